/*
 * Holds option settings set in the inspector: two 0 to 100 volume values with their sliders, and
 * string choice arrays for render, window mode, resolution and language, each with a Text label;
 * nothing here reads them.
 */
using UnityEngine;
using UnityEngine.UI;

public class Option : MonoBehaviour {

	[Header("Sound")]
	[Range(0, 100)] public float musicVolume;
	public Slider sliderVolume;
	[Range(0, 100)] public float musicSFX;
	public Slider sliderSFX;

	
	[Header("Graphics Render")]
	public string[] graphicRender;
	public Text graphicRenderText;

	[Header("Windowed Mode")]
	public string [] windowed;
	public Text windowedText;

	[Header("Resolution")]
	public string[] resolution;
	public Text resolutionText;

	[Header("Languages")]
	public string[] languages;
	public Text languagesText;

	void Start () {
		
	}

	void Update () {
		
	}
}
