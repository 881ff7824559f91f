/*
 * Makes a scene entity whose activation flips it between open and closed by swapping two door
 * objects; open reads the open doors' active flag, and outfits feeds the dressing-up screen.
 */
using UnityEngine;

public class Wardrobe : Lantevan.Entity {
    public GameObject openDoors;
    public GameObject closedDoors;
    public Lantevan.OutfitData[] outfits;

    public bool open {
        get { return openDoors != null && openDoors.activeSelf; }
        set {
            if (openDoors != null) {
                openDoors.SetActive(value);
            }
            if (closedDoors != null) {
                closedDoors.SetActive(!value);
            }
        }
    }

    public override void Activate(Lantevan.Character character) {
        open = !open;
    }
}
