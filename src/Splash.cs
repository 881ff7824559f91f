/*
 * Runs a splash sequence one step per frame. The first Update starts the full-screen movie if a
 * file is set, and the next shows the image. Later frames count time until imageDuration passes;
 * at that point complete turns true and, outside the editor, the garden scene loads. State 3
 * leaves Update idle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
    public string videoFile;
    public float imageDuration = 3.0f;
    public GameObject image;

    public bool complete { get { return _imageTimer >= imageDuration; } }

    int _state;
    float _imageTimer = 0.0f;

    protected void Start()
    {
        if (image != null)
        {
            image.SetActive(false);
        }
    }

    protected void Update()
    {
        if (_state == 0)
        {
            if (videoFile != null)
            {
                Handheld.PlayFullScreenMovie(videoFile, Color.red, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
            }

            _state++;
        }
        else if (_state == 1)
        {
            if (image != null)
            {
                image.SetActive(true);
            }

            _state++;
        }
        else if (_state == 2)
        {
            _imageTimer += Time.deltaTime;

            if (complete)
            {
                _state++;

                if (!Application.isEditor)
                {
                    SceneManager.LoadScene("garden");
                }
            }
        }
    }
}
