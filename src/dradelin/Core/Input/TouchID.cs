/*
 * Values count up from -3, so Middle is -3, Right -2, Left -1 and None 0.
 */
using UnityEngine;

namespace dradelin.Core.Input
{
	enum TouchID 
	{
		Middle = -3,
		Right,
		Left,
		None
	};
}
