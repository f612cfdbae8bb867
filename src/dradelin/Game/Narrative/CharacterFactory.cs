using UnityEngine;
using System.Collections.Generic;     //List
using dradelin.Core;

namespace dradelin.Game.Narrative
{
	/// <summary>
	/// AddComponentMenu has no effect here, because this class is not a MonoBehaviour.
	/// </summary>
	[AddComponentMenu ("xlDev/Narrative/CharacterFactory")]
    public class CharacterFactory
    {

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
