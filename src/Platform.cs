/*
 * On start, clones each non-null entry of winGoToInstantiate, parents the clone under this object
 * and activates it.
 */
using UnityEngine;
using dradelin.Core;

public class Platform : Singleton<Platform> {
	public GameObject[] winGoToInstantiate;
	public GameObject[] osxGoToInstantiate;

	void Start() {
		if(winGoToInstantiate != null)
		{
			foreach(GameObject go in winGoToInstantiate)
			{
				if(go == null)
					continue;

				GameObject instance = GameObject.Instantiate(go) as GameObject;
				instance.transform.parent = transform;
				instance.SetActive(true);
			}
		}
	}
}
