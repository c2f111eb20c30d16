/*
 * Runs A* searches with eight-way movement over a grid of cells, one search at a time, as a
 * coroutine that yields a frame after each second of real time. Init must be called first; it
 * builds one PathNode per cell, and every search reuses them. While a search runs, StartSearch
 * queues new requests, replacing a queued request with the same id, and marks the running search
 * cancelled if its id matches. When a search ends, ProcessNextRequest reports through the stored
 * callback and then starts the oldest queued request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarneRa.utility;
using UnityEngine;
using Math = System.Math;

namespace GarneRa.AStar
{
//***********************************************************************
	public class Pathfinder : MonoBehaviour
	{
		/// <summary>
		/// Cost of one diagonal step; orthogonal steps cost 1.
		/// </summary>
		private static readonly double SQRT_2 = Math.Sqrt(2.0);

		/// <summary>
		/// One slot per surrounding cell in neighborNodes.
		/// </summary>
		private static readonly int MAX_NEIGHBOURS = 8;
		/// <summary>
		/// A request waiting in searchRequests; ReplaceSearchRequest edits these properties in
		/// place on the queued object.
		/// </summary>
		private class SearchRequest
		{
			public int Id { get; set; }

			public IntVector2 Start { get; set; }

			public IntVector2 End { get; set; }

			public OnComplete OnCompleteDelegate { get; set; }
		}

		public enum PathErrors
		{
			NONE,
			START_END_IDENTICAL,
			END_INVALID,
			NO_PATHFOUND,
			SEARCH_CANCELED

		};
		/// <summary>
		/// Receives the result cells listed from start to end, and the outcome.
		/// </summary>
		public delegate void OnComplete(IntVector2[] _path, PathErrors _error);

		/// <summary>
		/// Nodes already expanded in the current search; they are never revisited.
		/// </summary>
		OpenCloseMap closedSet;
		/// <summary>
		/// Nodes discovered but not yet expanded.
		/// </summary>
		OpenCloseMap openSet;
		/// <summary>
		/// Every node given a cost in the current search; its G is read back to compare competing
		/// routes.
		/// </summary>
		OpenCloseMap runtimeSet;

		/// <summary>
		/// Open nodes ordered by PathNode.COMPARER. Pop gives the next node to expand, and Update
		/// re-sorts a node whose cost has dropped.
		/// </summary>
		PriorityQueue<PathNode> orderedOpenSet;

		/// <summary>
		/// Predecessor of each reached cell on its cheapest known route; ReconstructPath follows it
		/// back from the end.
		/// </summary>
		PathNode[,] cameFrom;
		/// <summary>
		/// One node per cell, built by Init. Start, end and neighbours all come from here, so nodes
		/// can be compared by reference.
		/// </summary>
		PathNode[,] searchGrid;
		ICell[,] cellList;

		int width;
		int height;
		/// <summary>
		/// Real time of the search start or of the last yield.
		/// </summary>
		float time;
		/// <summary>
		/// Filled by StoreNeighborNodes for the node being expanded; null slots lie outside the
		/// grid.
		/// </summary>
		PathNode[] neighborNodes;

		PathNode start;
		PathNode end;
		/// <summary>
		/// ReconstructPath pushes cells from the end back to the start, so ToArray lists them start
		/// first.
		/// </summary>
		Stack<IntVector2> path;

		Queue<SearchRequest> searchRequests;
		OnComplete onCompleteDelegate;
		/// <summary>
		/// True from the start of a search until its callback has returned.
		/// </summary>
		bool searching;
		/// <summary>
		/// Set when a request arrives with the running search's id; it turns a found path into
		/// SEARCH_CANCELED.
		/// </summary>
		bool cancelSearch;
		int searchId;
		/// <summary>
		/// Passed unchanged to PathSmoother.Smooth with every result.
		/// </summary>
		uint smoothCellIgnoreTypes;

		//---------------------------------------------------------------

		public void Init(ICell[,] _cellList, int _width, int _height, uint _smoothCellIgnoreTypes)
		{
			// _width and _height must match the dimensions of _cellList, because the grid arrays
			// and the bounds checks in StoreNeighborNodes all use them.
			width = _width;
			height = _height;
			cellList = _cellList;
			smoothCellIgnoreTypes = _smoothCellIgnoreTypes;

			closedSet = new OpenCloseMap(width, height);
			openSet = new OpenCloseMap(width, height);
			runtimeSet = new OpenCloseMap(width, height);

			//allocate required memory.
			cameFrom = new PathNode[width, height];
			searchGrid = new PathNode[width, height];
			path = new Stack<IntVector2>();
			searchRequests = new Queue<SearchRequest>();

			orderedOpenSet = new PriorityQueue<PathNode>(PathNode.COMPARER);

			// Must run after searchGrid is allocated, because it fills that array.
			CopyCellList(_cellList);
		}

		//---------------------------------------------------------------

		public void StartSearch(int _id, IntVector2 _start, IntVector2 _end, OnComplete _onComplete)
		{
			// Both checks run before the busy check, so these errors are reported at once even
			// while another search runs. _end must lie inside the grid.
			if (_start == _end)
			{
				_onComplete.Invoke(path.ToArray(), PathErrors.START_END_IDENTICAL);
				return;
			}
			if (!cellList[_end.X, _end.Y].IsValidTarget())
			{
				_onComplete.Invoke(path.ToArray(), PathErrors.END_INVALID);
				return;
			}

			if (searching)
			{
				if (searchId == _id)
				{
					cancelSearch = true;
				}
				// At most one queued request per id: a newer request overwrites the older one's
				// start, end and callback, and keeps its place in the queue.
				if (ReplaceSearchRequest(_id, _start, _end, _onComplete) == true)
				{
					return;
				}
				SearchRequest searchRequest = new SearchRequest
				{
					Id = _id,
					Start = _start,
					End = _end,
					OnCompleteDelegate = _onComplete
				};
				searchRequests.Enqueue(searchRequest);
				return;
			}
			searching = true;
			cancelSearch = false;
			searchId = _id;
			start = searchGrid[_start.X, _start.Y];
			end = searchGrid[_end.X, _end.Y];
			onCompleteDelegate = _onComplete;


			// The same collections serve every search, so all per-search state is reset before the
			// start node is inserted.
			closedSet.Clear();
			openSet.Clear();
			runtimeSet.Clear();
			orderedOpenSet.Clear();
			path.Clear();
			time = Time.realtimeSinceStartup;

			//insert start.
			start.G = 0.0;
			// Start has G 0, so its F is just the straight-line estimate.
			start.H = Heuristic(start, end);
			start.F = start.H;
			openSet.Add(start);
			runtimeSet.Add(start);
			orderedOpenSet.Push(start);

			//clear came from map
			ClearCameFrom();

			// StartCoroutine runs Search synchronously up to its first yield, so a search that
			// finishes within a second calls the callback before StartSearch returns.
			StartCoroutine(Search());
		}

		//---------------------------------------------------------------

		private bool ReplaceSearchRequest(int _id, IntVector2 _start, IntVector2 _end, OnComplete _onComplete)
		{
			foreach (var searchRequest in searchRequests)
			{
				if (searchRequest.Id == _id)
				{
					searchRequest.Start = _start;
					searchRequest.End = _end;
					searchRequest.OnCompleteDelegate = _onComplete;
					return true;
				}
			}
			return false;
		}

		//---------------------------------------------------------------

		IEnumerator Search()
		{
			// Pops the best open node, stops when it is the end node, and otherwise expands its up
			// to eight neighbours.
			while (orderedOpenSet.Count > 0)
			{
				PathNode openNode = orderedOpenSet.Pop();
				// Reference comparison against the searchGrid node. The search ends when the end
				// node is popped, not when it is first discovered, so its cost is final.
				if (openNode != end)
				{
					openSet.Remove(openNode);
					closedSet.Add(openNode);

					neighborNodes = new PathNode[MAX_NEIGHBOURS];
					StoreNeighborNodes(openNode);

					foreach (var neighbour in neighborNodes)
					{
						if (neighbour == null)
						{
							continue;
						}
						if (closedSet.Contains(neighbour))
						{
							continue;
						}
						// Asks the neighbour whether it can be entered, passing the cell being
						// expanded from.
						if (neighbour.IsWalkable(cellList[openNode.X, openNode.Y]) == false)
						{
							continue;
						}

						double tentativeGScore = 0.0;
						// Every node pushed to orderedOpenSet was added to runtimeSet first, so
						// the expanded node's best G is read here.
						if (runtimeSet.Contains(openNode))
						{
							tentativeGScore = runtimeSet[openNode].G;
						}
						// Example: from (3,4) to (4,5) the step adds SQRT_2, so G 2.0 becomes
						// about 3.41.
						tentativeGScore += NeighborDistance(openNode, neighbour);
						bool wasAdded = false;
						if (openSet.Contains(neighbour) == false)
						{
							openSet.Add(neighbour);
							wasAdded = true;
						}
						else
						{
							// A known neighbour keeps its route unless this one is strictly
							// cheaper, so ties keep the earlier route.
							if (tentativeGScore >= runtimeSet[neighbour].G)
							{
								continue;
							}
						}
						cameFrom[neighbour.X, neighbour.Y] = openNode;
						if (runtimeSet.Contains(neighbour) == false)
						{
							runtimeSet.Add(neighbour);
						}
						PathNode runtimeNeighbor = runtimeSet[neighbour];
						runtimeNeighbor.G = tentativeGScore;
						runtimeNeighbor.H = Heuristic(neighbour, end);
						runtimeNeighbor.F = runtimeNeighbor.G + runtimeNeighbor.H;
						// New nodes enter the queue; known nodes whose cost just dropped are
						// re-sorted in place.
						if (wasAdded)
						{
							orderedOpenSet.Push(neighbour);
						}
						else
						{
							orderedOpenSet.Update(neighbour);
						}
					}

					// Checked once per expanded node, so a single expansion is never split across
					// frames.
					if (Time.realtimeSinceStartup - time >= 1.0f)
					{
						yield return null;
						time = Time.realtimeSinceStartup;
					}
				}
				else
				{
					// The end cell has no entry in cameFrom pointing to itself, so it is pushed
					// here before its predecessors.
					path.Push(new IntVector2(end.X, end.Y));
					ReconstructPath(cameFrom, end);
					ProcessNextRequest(PathErrors.NONE);
					yield break;
				}
			}
			// The open set ran empty without reaching the end, so path is still empty.
			ProcessNextRequest(PathErrors.NO_PATHFOUND);
		}

		//---------------------------------------------------------------

		private void ProcessNextRequest(PathErrors _error)
		{
			// Cancellation only replaces a found path; a cancelled search that found nothing still
			// reports NO_PATHFOUND.
			if (cancelSearch == true && _error == PathErrors.NONE)
			{
				path.Clear();
				onCompleteDelegate(path.ToArray(), PathErrors.SEARCH_CANCELED);
			}
			else
			{
				onCompleteDelegate(PathSmoother.Smooth(cellList, path.ToArray(), smoothCellIgnoreTypes), _error);
			}
			// The flags are reset only after the callback, so a StartSearch call made inside the
			// callback is queued rather than started.
			cancelSearch = false;
			searching = false;
			if (searchRequests.Count == 0)
			{
				return;
			}
			
			// The dequeued request goes through every check in StartSearch again, including the
			// immediate error callbacks.
			SearchRequest request = searchRequests.Dequeue();
			StartSearch(request.Id, request.Start, request.End, request.OnCompleteDelegate);
		}

		//---------------------------------------------------------------

		private void ClearCameFrom()
		{
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					cameFrom[x, y] = null;
				}
			}
		}

		//---------------------------------------------------------------

		private void CopyCellList(ICell[,] _cellList)
		{
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					searchGrid[x, y] = new PathNode(x, y, _cellList[x, y]);
				}
			}
		}

		//---------------------------------------------------------------

		private void ReconstructPath(PathNode[,] _from, PathNode _current)
		{
			// The start cell's entry stays null because it is closed before any neighbour could
			// claim it, so the loop ends right after pushing the start. Example: end (2,1) reached
			// from (1,0), itself reached from start (0,0), gives [(0,0),(1,0),(2,1)].
			PathNode previous = _from[_current.X, _current.Y];
			while (previous != null)
			{
				path.Push(new IntVector2(previous.X, previous.Y));
				// Reconstruction throws once more cells have been pushed than the grid holds, the
				// end cell included.
				if (path.Count > width * height)
				{
					throw new ApplicationException();
				}
				previous = _from[previous.X, previous.Y];
			}
		}

		//---------------------------------------------------------------

		private double Heuristic(PathNode _start, PathNode _end)
		{
			// Straight-line distance never exceeds the cost of a route made of 1 and SQRT_2 steps.
			// For example, (0,0) to (3,4) gives 5, while the cheapest route costs 3·SQRT_2+1,
			// about 5.24.
			return Math.Sqrt((_start.X - _end.X)*(_start.X - _end.X) + (_start.Y - _end.Y)*(_start.Y - _end.Y));
		}

		//---------------------------------------------------------------

		private double NeighborDistance(PathNode _start, PathNode _end)
		{
			// For adjacent cells the sum is 1 for an orthogonal step and 2 for a diagonal one; a
			// sum above 2 throws.
			int absX = Math.Abs(_start.X - _end.X);
			int absY = Math.Abs(_start.Y - _end.Y);
			int total = absX + absY;
			switch (total)
			{
				case 1:
					return 1.0;
				case 2:
					return SQRT_2;
				case 0:
					return 0.0;
			}
			throw new ApplicationException();
		}

		//---------------------------------------------------------------

		private void StoreNeighborNodes(PathNode _openNode)
		{
			int x = _openNode.X;
			int y = _openNode.Y;

			// Slots 0–2 hold row y-1 from x-1 to x+1, slots 3–4 the left and right cells, and
			// slots 5–7 row y+1. A slot is null when its cell is outside the grid; at (0,0) slots
			// 0, 1, 2, 3 and 5 are null.
			if (x > 0 && y > 0)
			{
				neighborNodes[0] = searchGrid[x - 1, y - 1];
			}
			else
			{
				neighborNodes[0] = null;
			}

			if (y > 0)
			{
				neighborNodes[1] = searchGrid[x, y - 1];
			}
			else
			{
				neighborNodes[1] = null;
			}

			if (x < width - 1 && y > 0)
			{
				neighborNodes[2] = searchGrid[x + 1, y - 1];
			}
			else
			{
				neighborNodes[2] = null;
			}

			if (x > 0)
			{
				neighborNodes[3] = searchGrid[x - 1, y];
			}
			else
			{
				neighborNodes[3] = null;
			}

			if (x < width - 1)
			{
				neighborNodes[4] = searchGrid[x + 1, y];
			}
			else
			{
				neighborNodes[4] = null;
			}

			if (x > 0 && y < height - 1)
			{
				neighborNodes[5] = searchGrid[x - 1, y + 1];
			}
			else
			{
				neighborNodes[5] = null;
			}

			if (y < height - 1)
			{
				neighborNodes[6] = searchGrid[x, y + 1];
			}
			else
			{
				neighborNodes[6] = null;
			}

			if (x < width - 1 && y < height - 1)
			{
				neighborNodes[7] = searchGrid[x + 1, y + 1];
			}
			else
			{
				neighborNodes[7] = null;
			}
		}
	}
}
