using System.Collections.Generic;
using UnityEngine;
using dradelin.Core;
using dradelin.Engine.PCG;

namespace dradelin.Engine.Urbanize
{
	/// <summary>
	/// Represents a tree that holds information about blocks in a grid
	/// </summary>
	public class BlockTree : BinaryTree<BlockTree.BlockData>
	{
		/// <summary>
		/// Creates an empty tree.
		/// </summary>
		public BlockTree()
				: base()
		{
			// empty
		}

		/// <summary>
		/// Removes all nodes of the tree.
		/// </summary>
		public void Clear()
		{
			// Iterative post-order walk, so a deep or unbalanced tree cannot overflow the call
			// stack while its links are being cut.
			Stack<BinaryNode> stack = new Stack<BinaryNode>();
			// Marks the node just finished, so a parent whose right child was already walked is
			// not walked into again.
			BinaryNode lastVisited = null;
			BinaryNode node = root;
			// clear root
			root = null;
			// exit if stack is empty and no nodes are available to visit
			while (stack.Count > 0 || node != null)
			{
				// progress to the left
				while (node != null)
				{
					stack.Push(node);
					node = node.left;
				}
				// peek last node from the stack
				BinaryNode peek = stack.Peek();
				// progress to the right
				if (peek.right != null && peek.right != lastVisited)
				{
					// The right subtree is walked first; the parent stays on the stack until both
					// children are done.
					node = peek.right;
					continue;
				}
				// set node to a clean state
				peek.right = null;
				peek.left = null;
				// remove last node from stack
				lastVisited = stack.Pop();
			}
		}

		/// <summary>
		/// Adds a block to the tree. The block placement depends on its center.
		/// </summary>
		public bool Add(BlockData newBlock, Dictionary<int, Cell> hierarchy, Queue<int> chunks, Queue<int> hallways, out float hallwayArea)
		{
			// Stays 0 when the block is null, so the out value is always assigned.
			hallwayArea = 0.0f;
			if (newBlock == null)
				return false;
			// create a new node based on the given cell
			BinaryNode newNode = new BinaryNode(newBlock);
			// at start, the tree is empty - new node becomes the root node
			if (root == null)
			{
				root = newNode;
				newBlock.UpdateSurfaces(hierarchy, chunks, hallways, ref hallwayArea);
				return true;
			}
			// decide where to insert the node
			BinaryNode current = root;
			while (current != null)
			{
				// opposite axis is for the new section coordinate
				int newAxis = CellDirections.AxisCoord(newBlock.segment.dir);
				// save axis for neighbors
				int curAxis = CellDirections.AxisCoord(current.data.segment.dir);
				// new and cur axes should not be equal - section should belong only to one type of axis
				if (newAxis != curAxis)
					current.data.AddSection(newBlock, newAxis);
				// axis of insert sorting
				int axis = 1 - curAxis;
				// if the center of the new block is smaller than in current node
				if (newBlock.segment.center[axis] < current.data.segment.center[axis])
				{
					// if there is no left node - create and assign a new one and stop
					if (current.left == null)
					{
						current.left = newNode;
						// Surfaces are computed only once the node is linked, so each block is
						// split exactly once.
						newBlock.UpdateSurfaces(hierarchy, chunks, hallways, ref hallwayArea);
						// stop iteration
						current = null;
					}
					// or move down to the node at the left
					else
					{
						current = current.left;
					}
				}
				// or if there is no any node at the right - create and assign a new one and stop
				else if (current.right == null)
				{
					current.right = newNode;
					newBlock.UpdateSurfaces(hierarchy, chunks, hallways, ref hallwayArea);
					// stop iteration
					current = null;
				}
				// or move down to the node at the right
				else
				{
					current = current.right;
				}
			}
			return true;
		}

		/// <summary>
		/// Adds all block-based coordinates between clamp ranges for the specified cell size in the boundaries of the represented rectangle.
		/// The valuee of the rect exclude the hallway region.
		/// </summary>
		public void AddGridSections(Rect surface, Rect cell, uint hallwayCount = 0)
		{
			Queue<BinaryNode> queue;
			if (hallwayCount > 0)
				queue = new Queue<BinaryNode>((int)hallwayCount);
			else
				queue = new Queue<BinaryNode>();
			// enqueue root
			queue.Enqueue(root);
			// exit if queue is empty
			while (queue.Count > 0)
			{
				// work with current node
				BinaryNode node = queue.Dequeue();
				// fill empty gaps in the section tables
				int segAxis = CellDirections.AxisCoord(node.data.segment.dir);
				// Limits the grid range to the surface extent along this segment's own axis.
				node.data.AddGridSections(surface.min[segAxis], surface.max[segAxis], cell.size[segAxis]);
				// add current node children to the queue
				if (node.left != null) queue.Enqueue(node.left);
				if (node.right != null) queue.Enqueue(node.right);
			}
		}

		/// <summary>
		/// Splits the valid hallway cells to different section extents.
		/// </summary>
		public void SplitAndRegisterHallways(Dictionary<int, Cell> hierarchy, Queue<int> hallways)
		{
			// Same breadth-first walk; the tree must not be empty here either.
			Queue<BinaryNode> queue = new Queue<BinaryNode>(hallways.Count);
			// enqueue root
			queue.Enqueue(root);
			// exit if queue is empty
			while (queue.Count > 0)
			{
				// work with current node
				BinaryNode node = queue.Dequeue();
				node.data.SplitHallway(hierarchy, hallways);
				// add current node children to the queue
				if (node.left != null) queue.Enqueue(node.left);
				if (node.right != null) queue.Enqueue(node.right);
			}
		}

		/// <summary>
		/// Represents data for each node of the tree.
		/// </summary>
		public class BlockData
		{
			public Cell block;
			public Cell hallway;
			public Cell chunkA;
			public Cell chunkB;
			public BlockSegment segment;
			public float minCellSize;

			public BlockData(Dictionary<int, Cell> hierarchy, Cell curCell, CellDirection splitAlongDir, float offset, float segSize, float minBlockSize, float unitMeter = 1.0f)
			{
				// assign minimum size for the block cell
				minCellSize = minBlockSize;
				// save direction for a pair of split cells
				CellDirection cellSplitDir = CellDirections.Side(splitAlongDir);
				// axis is used for specifying the block direction
				int axis = CellDirections.AxisCoord(cellSplitDir);
				// xAxis is a byte which specifies the side of the hallway -
				// 0 or 1 for vertical blocks, 1 or 0 for horizontal blocks.
				// axisX === !axis
				int xAxis = 1 - axis;
				// next variable is used to store the split coordinate
				Vector2 x_coord = Vector2.zero;
				float minSide = curCell.surface.min[xAxis];
				float maxSide = curCell.surface.max[xAxis];
				float length = maxSide - minSide;
				// An offset of zero means no second chunk: chunkB is never made and localEnd stays
				// 0.
				bool equalSize = Mathf.Approximately(0.0f, offset);
				// offset must be 0.5 if there is only one cell to place
				float localStart = (length - segSize).Snap(unitMeter);
				float localEnd = 0.0f;
				if (!equalSize)
				{
					// but the values can be drastically changed to reposition in the given space
					offset = 0.5f + (offset - 0.5f) * 0.5f;
					localStart = (length * offset - segSize * 0.5f).Snap(unitMeter);
					// Example: length 20, segSize 2, offset 0.8 gives 0.65, localStart 13 - 1 = 12
					// before Snap, and localEnd 20 - 12 - 2 = 6.
					localEnd = length - localStart - segSize;
				}
				// check min block size
				if (localStart < minBlockSize)
				{
					localStart = minBlockSize;
					if (!equalSize)
						localEnd = length - localStart - segSize;
				}
				// This check runs last, so it wins. In the example, with minBlockSize 8, localEnd
				// becomes 8 and localStart 20 - 8 - 2 = 10. If length is too small for both
				// minimums, the near chunk shrinks.
				if (!equalSize && localEnd < minBlockSize)
				{
					localEnd = minBlockSize;
					localStart = length - localEnd - segSize;
				}
				// save calculated variant depending on parent size
				x_coord[xAxis] = minSide + localStart + segSize * 0.5f;
				// create a hallway cell as a split part of the inner block's space
				hallway = new Cell(hierarchy, curCell, "Hallway");
				hallway.isBlock = false;
				hallway.isOpen = true;
				// create first chunk cell even if the block size wasn't modified at all
				chunkA = new Cell(hierarchy, curCell, "Cell");
				if (!equalSize)
					chunkB = new Cell(hierarchy, curCell, "Cell");
				// calculate positions of the hallway based on the selected split axis
				Vector2 start = x_coord,
						end = x_coord;
				start[axis] = curCell.surface.min[axis];
				end[axis] = curCell.surface.max[axis];
				// assign the chosen cell to the datum's value
				block = curCell;
				// create a new segment
				segment = new BlockSegment(cellSplitDir, start, end, segSize);
			}

			/// <summary>
			/// Adds all gap coordinates in the defined range according to the specified cell size.
			/// </summary>
			public void AddGridSections(float start, float end, float cellSize)
			{
				// reject calculation if there is no place or grid size is too small
				if (end <= start || Mathf.Approximately(0.0f, cellSize))
					return;
				// use the opposite axis for coordinate checking - the segment's direction axis
				int axis = CellDirections.AxisCoord(segment.dir);
				// segment's section axis
				int segAxis = 1 - axis;
				// check if the defined range and segment coordinates are not equal
				if (start >= segment.end[axis] || end <= segment.start[axis])
					return;
				// prepare initial position of the vector
				Vector2 section = Vector2.zero;
				section[axis] = start;
				section[segAxis] = segment.center[segAxis];
				// store size to avoid the frequent copies
				int sectListCount;
				// section index is kept between the steps of the range
				int i = 0;
				// for each value in the defined range and segment's bounds check - iterate through each
				while (section[axis] <= end && section[axis] < segment.end[axis])
				{
					// get current sections count
					sectListCount = segment.sections.Count;
					// reset invalid coordinate count
					int invalidSections = 0;
					// process each section in the loop
					for (; i < sectListCount; i++)
					{
						// check if the new section coordinate exceeds the segment's end
						if (section[axis] >= segment.end[axis])
						{
							// decrease counter to zero to avoid the extra loop of the inserting step
							invalidSections = -1;
							// stop iteration
							break;
						}
						// get neighbor section
						Vector2 otherSection = segment.sections[i].sectionPoint;
						// get neighbor's section properties
						var otherInfo = segment.sections[i].info;
						// get left side of block and calculate difference with the calculated section's coordinate
						float sectionSide = otherSection[axis] - otherInfo.size * 0.5f;
						float difference = sectionSide - section[axis];
						// if calculated difference is in neighbor's block cell extents along specified axis
						if (Mathf.Abs(difference) < otherInfo.size)
						{
							// stop iteration
							invalidSections = -1;
							break;
						}
						// if the other section cell is defined
						if (otherInfo.size > 0)
						{
							// get right side of block and calculate difference with the calculated section's coordinate
							sectionSide = otherSection[axis] + otherInfo.size * 0.5f;
							difference = sectionSide - section[axis];
							// if calculated difference is in neighbor's block cell extents along specified axis
							if (Mathf.Abs(difference) < otherInfo.size)
							{
								invalidSections = -1;
								break;
							}
						}
						// decide where to place a section
						if (section[axis] < otherSection[axis])
							break;
						// The insert position is just after the last section passed.
						invalidSections = (i + 1);
					}
					// insert block's data if the section is valid
					if (invalidSections >= 0)
					{
						segment.sections.Insert(invalidSections, new BlockSection(section));
					}
					// increase by grid size
					section[axis] += cellSize;
				}
			}

			/// <summary>
			/// Adds neighbor section to the segment's list.
			/// </summary>
			public bool AddSection(BlockData newBlock, int otherAxis)
			{
				// the other segment's axis to replace section and compare coordinates
				int axis = 1 - otherAxis;
				// use two vectors to filter valid position relative to neighbour's block cell width or height
				Vector2 newPoint = Vector2.zero;
				Vector2 filterDir = Vector2.zero;
				// Checks whether the new segment starts on this segment's line, within half its
				// width. A +1 filter means the new hallway leads toward the positive side; -1
				// means it ends here.
				float segmentCoord = newBlock.segment.start[otherAxis];
				// check whether the new segment starts or ends at this segment
				if (Mathf.Abs(segmentCoord - segment.center[otherAxis]) <= newBlock.segment.size * 0.5f)
				{
					// found neighbor
					filterDir[otherAxis] = +1.0f;
					newPoint[otherAxis] = segment.center[otherAxis];
					newPoint[axis] = newBlock.segment.start[axis];
				}
				else if (Mathf.Abs(newBlock.segment.end[otherAxis] - segment.center[otherAxis]) <= newBlock.segment.size * 0.5f)
				{
					// found neighbor
					filterDir[otherAxis] = -1.0f;
					newPoint[otherAxis] = segment.center[otherAxis];
					newPoint[axis] = newBlock.segment.end[axis];
				}
				// exit if the point, check and directions weren't found
				if (filterDir == Vector2.zero)
					return false;
				// find nearest section based on size
				int i = 0;
				for (int count = segment.sections.Count; i < count; i++)
				{
					var section = segment.sections[i];
					Vector2 otherPoint = section.sectionPoint;
					var info = section.info;
					// calculate the signed difference between the new point and the iterated point
					float difference = otherPoint[axis] - newPoint[axis];
					bool corrected = false;
					float mainDist = 0.5f;
					float addDist = 1.0f;
					// A point within half an existing section's size snaps onto that section.
					// Otherwise, a point closer than the new width is moved to exactly the sum of
					// the two half sizes from it, so the two widths touch without overlapping.
					if (newBlock.segment.size > 0 && Mathf.Abs(difference) < info.size * mainDist)
					{
						newPoint[axis] = otherPoint[axis];
						corrected = true;
					}
					else if (Mathf.Abs(difference) < newBlock.segment.size * addDist)
					{
						if (difference < 0)
							newPoint[axis] = otherPoint[axis] + (info.size * 0.5f + newBlock.segment.size * 0.5f);
						else
							newPoint[axis] = otherPoint[axis] - (info.size * 0.5f + newBlock.segment.size * 0.5f);
						corrected = true;
					}
					// adjust new position to snap between existing blocks - not between chunks
					if (corrected && newBlock.chunkB != null)
					{
						// get start position
						float positionStart = newPoint[axis] + newBlock.segment.size * 0.5f;
						// calculate behavior if the edge of cell exceeds additional cell width
						if (positionStart >= newBlock.block.surface.max[axis])
						{
							// step back by adding cell height
							newPoint[axis] -= newBlock.segment.size * 2.0f;
							// check if the new point is inside the minimum cell bounds and add another cell if the edge is exceeded
							if (newPoint[axis] <= newBlock.block.surface.min[axis])
							{
								newPoint[axis] += newBlock.segment.size;
							}
							// already stepped back to potentially valid position - check for the adjacent chunks
							if (newPoint[axis] - newBlock.block.surface.min[axis] < newBlock.minCellSize
									|| newBlock.block.surface.max[axis] - newPoint[axis] < newBlock.minCellSize)
							{
								newPoint[axis] = newBlock.block.surface.max[axis] - newBlock.segment.size * 0.5f;
							}
						}
						newBlock.segment.start[axis] = newPoint[axis];
						newBlock.segment.end[axis] = newPoint[axis];
					}
					// insert into the end if the segments are equal
					if (Mathf.Approximately(0, otherPoint[axis] - newPoint[axis]))
						return true;
					// decide where to place the point
					if (otherPoint[axis] > newPoint[axis])
						break;
				}
				// insert a new section based on calculated point's position
				segment.sections.Insert(i, new BlockSection(newBlock.hallway, filterDir.ToClosestDirection(), newPoint, newBlock.segment.size));
				return true;
			}

			/// <summary>
			/// Updates surfaces of the cells based on the split coordinate and direction.
			/// </summary>
			public void UpdateSurfaces(Dictionary<int, Cell> hierarchy, Queue<int> chunks, Queue<int> hallways, ref float hallwayArea)
			{
				// save direction to specify the order of initialization
				// block === (curCell, chunkA/B), chunkA/B variants of direction in output or processing
				// 0 === chunkA[block]chunkB, 1 === chunkB[block]chunkA
				CellDirection order = CellDirections.Opposite(CellDirections.Side(segment.dir));
				// array of base directions for split filter
				Vector2[] dirLut = {
					Vector2.right,
					Vector2.up
				};
				// axis and side LUT - parallel and perpendicular 
				int axis = CellDirections.AxisCoord(segment.dir);
				int xAxis = 1 - axis;
				Vector2 parallel = dirLut[xAxis];
				Vector2 perpendicular = dirLut[axis];
				// save block cell size for hallway
				float selfSize = segment.size;
				// save surface bounds to find inner end
				float minBlockSide = block.surface.min[xAxis];
				float maxBlockSide = block.surface.max[xAxis];
				// get current doundings
				float blockLength = maxBlockSide - minBlockSide;
				// get hallway start and subtract area cell size
				float divideWidth = segment.start[xAxis] - minBlockSide - selfSize * 0.5f;
				// area size
				float other = blockLength - divideWidth - selfSize;
				if (Mathf.Approximately(0, other))
					chunkB = null;
				// first process order
				if (order <= CellDirection.South)
				{
					hallway.surface.min = parallel * (minBlockSide + divideWidth) + perpendicular * block.surface.min[axis];
					hallway.surface.max = parallel * (minBlockSide + divideWidth + selfSize) + perpendicular * block.surface.max[axis];
					chunkA.surface.min = parallel * minBlockSide + perpendicular * block.surface.min[axis];
					chunkA.surface.max = parallel * (minBlockSide + divideWidth) + perpendicular * block.surface.max[axis];
					if (chunkB != null)
					{
						chunkB.surface.max = parallel * maxBlockSide + perpendicular * block.surface.max[axis];
						chunkB.surface.min = parallel * (maxBlockSide - other) + perpendicular * block.surface.min[axis];
					}
				}
				// second process order
				else
				{
					hallway.surface.min = parallel * (minBlockSide + divideWidth) + perpendicular * block.surface.min[axis];
					hallway.surface.max = parallel * (minBlockSide + divideWidth + selfSize) + perpendicular * block.surface.max[axis];
					if (chunkB != null)
					{
						chunkB.surface.min = parallel * minBlockSide + perpendicular * block.surface.min[axis];
						chunkB.surface.max = parallel * (minBlockSide + divideWidth) + perpendicular * block.surface.max[axis];
						chunkA.surface.max = parallel * maxBlockSide + perpendicular * block.surface.max[axis];
						chunkA.surface.min = parallel * (maxBlockSide - other) + perpendicular * block.surface.min[axis];
					}
					else
					{
						chunkA.surface.min = parallel * minBlockSide + perpendicular * block.surface.min[axis];
						chunkA.surface.max = parallel * (minBlockSide + divideWidth) + perpendicular * block.surface.max[axis];
					}
				}
				// copy existing edges to the process order cells
				this.block.CopyEdgesToSplitCells(chunkA, hallway, chunkB, order);
				// connect current sections to the hallway cell
				if (hallway != null)
				{
					for (int i = 0, count = segment.sections.Count; i < count; i++)
					{
						CellEdge.CreateOppositeEdges(hallway, segment.sections[i].info.block, segment.sections[i].info.dir);
					}
					// save key and initiate edge creation after inserting the cell
					hierarchy.Add(hallway.Key, hallway);
					// store the hallway area
					hallwayArea = hallway.surface.Area();
				}
				if (chunkA != null)
				{
					if (hierarchy != null)
						hierarchy.Add(chunkA.Key, chunkA);
					if (chunks != null)
						chunks.Enqueue(chunkA.Key);
				}
				if (chunkB != null)
				{
					if (hierarchy != null)
						hierarchy.Add(chunkB.Key, chunkB);
					if (chunks != null)
						chunks.Enqueue(chunkB.Key);
				}
			}

			/// <summary>
			/// Splits the hallway region into small segments based on actual placed sections.
			/// </summary>
			public void SplitHallway(Dictionary<int, Cell> hierarchy, Queue<int> hallways)
			{
				// calculate inner space only if the hallway is valid
				if (hallway == null)
					return;
				// clear hallway from edges first in case of empty space
				if (segment.sections.Count == 0)
				{
					hallways.Enqueue(hallway.Key);
					hallway = null;
					return;
				}

				// save neighbours for reconnection
				Cell[][] neighbors = new Cell[4][];
				for (int i = 0; i < 4; i++)
				{
					int count = hallway.edges[i].Count;
					neighbors[i] = new Cell[count];
					for (int x = 0; x < count; x++)
					{
						neighbors[i][x] = hallway.edges[i][x].otherCell;
					}
				}
				// remove edges from neighbors and destroy corresponding data
				hallway.RemoveAllEdges();
				// store surface to edit and create a new one for the iterated ranges
				Rect space = hallway.surface;
				// axis of position - hallway opens along this axis
				int axis = CellDirections.AxisCoord(segment.dir);
				Vector2 point = Vector2.zero;
				// segment axis amount is required to process sections
				point[axis] = 1;
				CellDirection clDir = point.ToClosestDirection();
				// set initial position to iterate segment's space
				Vector2 start = space.min;
				Vector2 end = space.max;
				// The end is collapsed onto the start along the axis, and the walk builds pieces
				// from there.
				end[axis] = start[axis];
				// new empty cell which can be processed while iteration is in proress
				Cell last = null;
				// process each section and create new hallway if there is a space after the cell
				for (int i = 0; i < segment.sections.Count; i++)
				{
					var section = segment.sections[i];
					float localStart = section.sectionPoint[axis] - section.info.size * 0.5f;
					// Sections that begin before the current start overlap a piece already built,
					// so they are skipped.
					if (localStart < start[axis])
						continue;
					// check if the start position is ahead of the accumulated end - split
					if (end[axis] < localStart)
					{
						start[axis] = end[axis];
						end[axis] = localStart;
						// first stage of creation of new node into the tree
						if (end[axis] > start[axis])
							last = CreateNewHallway(hierarchy, hallways, neighbors, clDir, start, end, last);
					}
					// place start at the end of the last section
					start[axis] = localStart;
					// put where the segment for this cell ends
					end[axis] = section.sectionPoint[axis] + section.info.size * 0.5f;
					// create empty section for the current data
					if (end[axis] > start[axis])
						last = CreateNewHallway(hierarchy, hallways, neighbors, clDir, start, end, last);
					// reset start
					start[axis] = end[axis];
				}
				// iteration stopped and start is below the end, but the end is ahead - check if the final cell space is valid
				// this check is equal to the expression (end.y < space.max.y)
				if (start[axis] < hallway.surface.max[axis])
				{
					// remove extra check from the iteration to save space with hallway cells
					end = hallway.surface.max;
					// The tail piece always extends to the hallway's max corner.
					last = CreateNewHallway(hierarchy, hallways, neighbors, clDir, start, end, last);
				}
				// destroy the original edge
				hierarchy.Remove(hallway.Key);
				// reset hallway
				hallway = null;
			}

			/// <summary>
			/// Each piece gets edges to every neighbour of the original hallway, in all four
			/// directions, and is chained to the previous piece along buildDir.
			/// </summary>
			private Cell CreateNewHallway(Dictionary<int, Cell> hierarchy, Queue<int> hallways, Cell[][] neighbours, CellDirection buildDir, Vector2 min, Vector2 max, Cell lastHallway)
			{
				// create new hallway
				Cell last = new Cell(hierarchy, hallway.parent, "Hallway");
				// update ranges to be the fitted space
				last.surface = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
				// create edges for the new deallway
				for (int direction = 0; direction < CellDirections.Count; direction++)
					for (int i = 0, count = neighbours[direction].Length; i < count; i++)
						CellEdge.CreateOppositeEdges(last, neighbours[direction][i], (CellDirection)direction);

				// handle the case of segmenting hallway after 2nd part of iteration
				if (lastHallway != null)
					CellEdge.CreateOppositeEdges(lastHallway, last, buildDir);
				// set hallway state
				last.isBlock = false;
				last.isOpen = true;
				// add as open area to furting process
				hierarchy.Add(last.Key, last);
				// enqueue to access in the tree class
				hallways.Enqueue(last.Key);
				// return for consequent processing
				return last;
			}

			/// <summary>
			/// Represents a segment of the structure with directions list and start and end coordinates. Contains section coordinates, each connected to one of the four valid directions.
			/// </summary>
			public class BlockSegment
			{
				public Vector2 start;
				public Vector2 end;
				public float size;
				public CellDirection dir;
				public List<BlockSection> sections = new List<BlockSection>(16);

				public BlockSegment(CellDirection _dir, Vector2 _start, Vector2 _end, float _size)
				{
					dir = _dir;
					start = _start;
					end = _end;
					size = _size;
				}

				public Vector2 center
				{
					get
					{
						// Midpoint of start and end.
						return start + (end - start) * 0.5f;
					}
				}
			}

			/// <summary>
			/// Represents the section of hallway between cells and connects them.
			/// </summary>
			public class BlockSection
			{
				public Vector2 sectionPoint;
				public SectionInfo info;

				/// <summary>
				/// A grid point with no hallway: null block, direction Count and size 0.
				/// </summary>
				public BlockSection(Vector2 _section)
				{
					sectionPoint = _section;
					info.block = null;
					info.dir = CellDirection.Count;
					info.size = 0;
				}

				public BlockSection(Cell _cell, CellDirection _dir, Vector2 _section, float _segmentSize)
				{
					sectionPoint = _section;
					info.block = _cell;
					info.dir = _dir;
					info.size = _segmentSize;
				}
			}

			/// <summary>
			/// Represents a section info to describe hallway connection to different segments of the cell.
			/// </summary>
			public struct SectionInfo
			{
				public Cell block;
				public CellDirection dir;
				public float size;
			}
		}
	}
}
