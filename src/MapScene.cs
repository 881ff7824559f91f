/*
 * Runs the map scene. On start it places the plane at the saved location, or at the first
 * destination, and picks a story by the number of visits. A tap on another destination flies
 * there, and on arrival the scene is recorded and faded to.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Lantevan;

public class MapScene : SceneBase {
    public Map map;               // drag the map entity onto this in the editor
    public Entity hands;
    public StoryData introStory;
    public StoryData whereNextStory;
    public StoryData goHomeStory;

    private MapDestination _currentLocation;

    public override void Start() {
        base.Start();

        if (_ui) {
            _ui.SetMenuButtonVisible(false);
        }

        if (map != null) {
            // The saved id is a scene name. If it matches nothing, the first destination is used,
            // and the result is written back to the save.
            if (save.lastDestinationId != null) {
                _currentLocation = map.GetDestinationForScene(save.lastDestinationId);
            }

            if (_currentLocation == null) {
                _currentLocation = map.destinations[0];
            }

            if (_currentLocation != null) {
                save.lastDestinationId = _currentLocation.scene;
                if (map.plane != null) {
                    map.plane.position = map.GetLandingPositionForDestination(_currentLocation);
                    map.plane.rotation = Random.Range(0f, Mathf.PI * 2f);
                }
            }
        }

        // With N destinations: zero visits shows the intro, fewer than N-1 shows whereNext, and
        // otherwise goHome. For example, with 5 destinations, 4 visits shows goHome.
        if (save.visitedLocationsCount == 0) {
            PresentStory(introStory);
        } else if (save.visitedLocationsCount < map.destinations.Length - 1) {
            PresentStory(whereNextStory);
        } else {
            PresentStory(goHomeStory);
        }
    }

    protected override void InputDown(InputState input) {
        base.InputDown(input);

        if (map != null) {
            Vector2 p = map.WorldToLocal(input.worldPosition);
            MapDestination destination = map.GetDestinationUnderPoint(p);

            // Tapping the current location does nothing. Clearing _currentLocation after takeoff
            // means no destination is excluded while flying.
            if (destination != null && destination != _currentLocation) {
                map.SetCrossPosition(map.GetLandingPositionForDestination(destination));
                map.FlyTo(destination, ArrivedAtDestination);
                camera2d.SetZoom(1.2f, 0.5f);
                if (hands != null) {
                    hands.Move(0f, -2f, 0.3f, Ease.In);
                }
                _currentLocation = null;
            }
        }
    }

    public void ArrivedAtDestination(MapDestination destination) {
        save.lastDestinationId = destination.scene;
        string sceneToLoad = destination.scene;
        // Scenes whose name starts with "road" are not counted as visits. Until N-1 places are
        // visited they load "road-fly-by" instead. The scene fade begins after one second.
        if (sceneToLoad.IndexOf("road") == 0) {
            if (save.visitedLocationsCount < map.destinations.Length - 1) {
                sceneToLoad = "road-fly-by";
            }
        } else {
            save.AddVisitedLocation(sceneToLoad);
        }
        WaitAndRun(delegate() {
            FadeToScene(sceneToLoad);
        }, 1f);
    }

}
