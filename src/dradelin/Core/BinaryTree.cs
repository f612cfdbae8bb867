/*
 * Serializable binary tree holding only a root node; each node stores one value plus left and
 * right child links.
 */
using System;

using UnityEngine;

namespace dradelin.Core
{
	[Serializable]
	public class BinaryTree<T>
	{
		[Serializable]
		public class BinaryNode
		{
			public BinaryNode left;
			public BinaryNode right;
			public T data = default(T);

			public BinaryNode(T _data){
				data = _data;
			}
		}

		[SerializeField]
		public BinaryNode root;
	}
}
