using UnityEngine;
using Pathfinding;

namespace Pathfinding
{
	public interface IPathModifier
	{
		/// <summary>
		///  Order in which the path modifiers are executed.
		///  The ordering is done once when the scene starts, so it is not possible to change it in runtime and have any effect.
		///  Value is the same as for Priority.
		/// 
		///  See: Priority
		/// </summary>
		int Order {
			get;
		}

		void Apply ( Path p );

		/// <summary>
		/// Both methods take the same Path and return nothing, so any change is made on that Path
		/// object.
		/// </summary>
		void PreProcess ( Path p );
	}
}
