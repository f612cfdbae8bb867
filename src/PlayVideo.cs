/*
 * Shows a movie texture on this object's RawImage and plays it, optionally looping; Stop halts it,
 * clears the reference and disables the component.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource))]

public class PlayVideo : MonoBehaviour {
    public MovieTexture movie;


	public void Play(bool loop) {
		enabled = true;
		if(movie!=null) {
			movie.Stop();
        }
        GetComponent<UnityEngine.UI.RawImage>().texture = movie;
        if (movie!=null) {
			movie.loop = loop;
			movie.Play();
		}
	}

	public void Stop() {
		if(movie!=null) {
			movie.loop = false;
			movie.Stop();
			movie = null;
		}
		enabled = false;
	}
}
