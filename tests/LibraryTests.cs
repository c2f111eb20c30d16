// Job 17: the GarneRa library, the particle helpers and the random gear creator.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Example;
using GarneRa;
using GarneRa.AStar;
using GarneRa.FSM;
using GarneRa.utility;
using TorvaTec;
using UnityEngine;
using Xunit;
using Ray = GarneRa.utility.Ray;

namespace Tests
{
	/// <summary>
	/// Each test builds its own objects; the tests that create GameObjects first call
	/// EngineLoop.Reset, and NewPathfinder does the same before building its grid.
	/// </summary>
	public class LibraryTests
	{
		/// <summary>
		/// Grid cell for the pathfinder whose walkability is a plain flag, with an optional hook
		/// that runs once, the first time the cell is asked whether it can be walked.
		/// </summary>
		private class TestCell : ICell
		{
			public bool Blocked;
			public Action Hook;

			public uint CellType { get { return 0; } }

			public bool IsValidTarget()
			{
				return !Blocked;
			}

			public bool IsWalkable(ICell _from)
			{
				// The hook is cleared before it runs, so a hook that starts a new search cannot
				// fire itself again when that search checks this cell.
				Action hook = Hook;
				Hook = null;
				if (hook != null)
				{
					hook();
				}
				return !Blocked;
			}
		}

		/// <summary>
		/// Static so the test bodies and the hook lambdas can see the grid the latest NewPathfinder
		/// handed to the pathfinder; every call replaces it.
		/// </summary>
		private static TestCell[,] m_cells;

		/// <summary>
		/// Builds a square grid of open cells, blocks the listed coordinates, and initialises a
		/// Pathfinder component on a fresh GameObject with that grid as both width and height.
		/// </summary>
		private static Pathfinder NewPathfinder(int _size, params (int x, int y)[] _blocked)
		{
			EngineLoop.Reset();
			m_cells = new TestCell[_size, _size];
			for (int x = 0; x < _size; x++)
			{
				for (int y = 0; y < _size; y++)
				{
					m_cells[x, y] = new TestCell();
				}
			}
			foreach (var cell in _blocked)
			{
				m_cells[cell.x, cell.y].Blocked = true;
			}
			Pathfinder pathfinder = new GameObject("Pathfinder").AddComponent<Pathfinder>();
			pathfinder.Init(m_cells, _size, _size, 0);
			return pathfinder;
		}

		[Fact]
		public void PathGoesAroundBlockedCellsAndOpenPathIsSmoothed()
		{
			// Column x = 2 is blocked for y 0 to 3, so the only way from (0,0) to (4,0) on this 5
			// by 5 grid passes through (2,4).
			Pathfinder pathfinder = NewPathfinder(5, (2, 0), (2, 1), (2, 2), (2, 3));
			IntVector2[] found = null;
			Pathfinder.PathErrors error = Pathfinder.PathErrors.SEARCH_CANCELED;
			pathfinder.StartSearch(1, new IntVector2(0, 0), new IntVector2(4, 0), (_path, _error) => { found = _path; error = _error; });
			// The result reaches the callback only after an engine step, so this search runs in
			// the loop and not inside StartSearch.
			EngineLoop.Step();

			Assert.Equal(Pathfinder.PathErrors.NONE, error);
			Assert.Equal(new IntVector2(0, 0), found[0]);
			Assert.Equal(new IntVector2(4, 0), found[found.Length - 1]);
			Assert.Contains(new IntVector2(2, 4), found);
			Assert.All(found, _point => Assert.False(m_cells[_point.X, _point.Y].Blocked));

			// On an open grid the callback has already run without a step, and the path holds only
			// its two end points.
			pathfinder = NewPathfinder(5);
			pathfinder.StartSearch(1, new IntVector2(0, 0), new IntVector2(4, 2), (_path, _error) => found = _path);
			Assert.Equal(new[] { new IntVector2(0, 0), new IntVector2(4, 2) }, found);

			// A path of more than 100 cells is found on a larger grid.
			pathfinder = NewPathfinder(110);
			// Reset so that a NONE here can only come from the search on the 110 by 110 grid.
			error = Pathfinder.PathErrors.SEARCH_CANCELED;
			pathfinder.StartSearch(1, new IntVector2(0, 0), new IntVector2(109, 0), (_path, _error) => error = _error);
			EngineLoop.Step();
			Assert.Equal(Pathfinder.PathErrors.NONE, error);
		}

		[Fact]
		public void IdenticalStartEndAndInvalidEndAreReportedAtOnce()
		{
			Pathfinder pathfinder = NewPathfinder(3, (2, 2));
			List<Pathfinder.PathErrors> errors = new List<Pathfinder.PathErrors>();
			pathfinder.StartSearch(1, new IntVector2(1, 1), new IntVector2(1, 1), (_path, _error) => errors.Add(_error));
			pathfinder.StartSearch(1, new IntVector2(0, 0), new IntVector2(2, 2), (_path, _error) => errors.Add(_error));
			// Both failures reach their callbacks during StartSearch, with no step, in call order:
			// start equal to end, then an end on the blocked cell (2,2).
			Assert.Equal(new[] { Pathfinder.PathErrors.START_END_IDENTICAL, Pathfinder.PathErrors.END_INVALID }, errors);
		}

		[Fact]
		public void SameIdWhileSearchingQueuesAndCancelsTheRunningSearch()
		{
			Pathfinder pathfinder = NewPathfinder(4);
			List<string> results = new List<string>();
			// A cell checked during the first search asks again with the same id.
			m_cells[1, 0].Hook = () => pathfinder.StartSearch(7, new IntVector2(0, 0), new IntVector2(0, 3), (_path, _error) => results.Add("second " + _error + " " + _path[_path.Length - 1]));
			// While this search checks cell (1,0), the hook asks again with id 7, so the second
			// request arrives during the first search.
			pathfinder.StartSearch(7, new IntVector2(0, 0), new IntVector2(3, 0), (_path, _error) => results.Add("first " + _error + " " + _path.Length));
			EngineLoop.Step();

			// The first search ends cancelled with an empty path, and the queued second one then
			// completes with NONE and ends at (0,3).
			Assert.Equal(new[] { "first SEARCH_CANCELED 0", "second NONE (0,3)" }, results);
		}

		[Fact]
		public void BoxIntersectsRaysThroughIt()
		{
			Box box = new Box(new Vector3(0, 0, 0), new Vector3(2, 1, 1));
			Assert.True(box.Intersect(new Ray(new Vector3(-1, 0.5f, 0.5f), new Vector3(1, 0.1f, 0.1f))));
			Assert.True(box.Intersect(new Ray(new Vector3(3, 0.5f, 0.5f), new Vector3(-1, 0, 0))));
			Assert.False(box.Intersect(new Ray(new Vector3(-1, 2, 0.5f), new Vector3(1, 0, 0))));
			// The second vector (2,1,1) gives a width of 2, and both the slanted ray from the left
			// and the reversed ray from x = 3 hit the box.
			Assert.Equal(2f, box.GetWidth());
		}

		[Fact]
		public void GridFillsCircleAndPoolsFreePoints()
		{
			// Cell size 0.5 on a 10 by 10 grid, and a radius 2 circle around cell (5,5).
			Grid2D grid = new Grid2D(0.5f, 10, 10);
			grid.FillCircle(5, 5, 2, 10, 10);
			ArrayList pool = new ArrayList { "stale" };
			grid.UpdateGridPool(10, 10, ref pool);

			// 90 of the 100 cells stay free, and the stale entry is not kept alongside them, which
			// would give 91.
			Assert.Equal(90, pool.Count);
			Assert.False(grid.GridXy[5 * 10 + 5].free);
			// Cell 35 lies exactly 2 cells from the centre and is still free, so the circle's edge
			// is not filled.
			Assert.True(grid.GridXy[3 * 10 + 5].free);
			Assert.Equal(1.5f, grid.ConvertGridToWorld(3));
			// 1.45 / 0.5 = 2.9 becomes 2, so the conversion truncates; the reverse gives 3 * 0.5 =
			// 1.5.
			Assert.Equal(2, grid.ConvertWorldToGrid(1.45f));
		}

		[Fact]
		public void FsmSwitchesThroughInterStateAndBack()
		{
			FSM fsm = new FSM("test");
			List<string> events = new List<string>();
			bool go = false;
			for (int i = 0; i < 3; i++)
			{
				int id = i;
				fsm.AddState(id, _event => events.Add(id + ":" + _event), "S" + id);
			}
			// From state 0, once go holds, go to state 2 through inter state 1.
			fsm.AddTransition(0, () => go, 2, 1);
			fsm.SetState(0);
			fsm.Update();
			go = true;
			fsm.Update();

			Assert.Equal("S1", fsm.GetStateName());
			Assert.Equal(2, fsm.GetNextState());
			fsm.SetState(FSM.NEXT_STATE);
			Assert.Equal("S2", fsm.GetStateName());
			Assert.Equal(1, fsm.GetLastState());
			// In this list 1 marks entering, 0 each update and 2 leaving: state 0 is updated once
			// more in the second Update before the transition fires, and the FSM then waits in
			// state 1 until NEXT_STATE is asked for.
			Assert.Equal(new[] { "0:1", "0:0", "0:0", "0:2", "1:1", "1:2", "2:1" }, events);

			// Going back walks the entered states in reverse and stops at the first one.
			fsm.SetState(FSM.LAST_STATE);
			Assert.Equal("S1", fsm.GetStateName());
			fsm.SetState(FSM.LAST_STATE);
			Assert.Equal("S0", fsm.GetStateName());
			fsm.SetState(FSM.LAST_STATE);
			Assert.Equal("S0", fsm.GetStateName());
		}

		[Fact]
		public void CameraAndObjectExtensions()
		{
			EngineLoop.Reset();
			Camera camera = new GameObject("Camera").AddComponent<Camera>();
			camera.transform.position = new Vector3(1, 2, -10);
			Rect bounds = camera.OrthographicBounds();
			// Height 10 and width 17.778 make a 16:9 rectangle centred on the camera's x.
			Assert.Equal(10f, bounds.height, 3);
			Assert.Equal(17.778f, bounds.width, 2);
			Assert.Equal(1f, bounds.center.x, 3);
			Vector3 world = camera.ScreenToWorldPoint3D(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
			// The screen centre is projected onto the z = 0 plane, not onto the camera's z of -10.
			Assert.Equal(0f, world.z, 3);
			Assert.Equal(2f, world.y, 3);

			GameObject root = new GameObject("Root");
			GameObject first = new GameObject("First");
			GameObject deep = new GameObject("Deep");
			GameObject second = new GameObject("Second");
			first.transform.SetParent(root.transform);
			deep.transform.SetParent(first.transform);
			second.transform.SetParent(root.transform);
			Camera deepCamera = deep.AddComponent<Camera>();
			second.AddComponent<Camera>();
			// Deep is a grandchild under First, and Second is a direct child, so returning Deep's
			// camera shows the search follows child order depth first.
			Assert.Same(deepCamera, GameObjectExtension.GetComponentInChildrenAll<Camera>(root));
			// On an object without a RectTransform, rectTransform() gives back the object's own
			// transform.
			Assert.Same(deep.transform, deepCamera.rectTransform());
			Assert.Null(GameObjectExtension.GetComponentInChildrenAll<Light>(root));
		}

		[Fact]
		public void ParticleHelpersRestartAndRemoveFinishedEffects()
		{
			EngineLoop.Reset();
			GameObject effect = new GameObject("Effect");
			ParticleSystem child = new GameObject("Child").AddComponent<ParticleSystem>();
			child.transform.SetParent(effect.transform);
			effect.AddComponent<CFX_ShurikenThreadFix>();
			// Emission is off right after the component is added and comes back, playing, after
			// two steps.
			Assert.False(child.enableEmission);
			EngineLoop.Step();
			EngineLoop.Step();
			Assert.True(child.enableEmission);
			Assert.True(child.isPlaying);

			GameObject pooled = new GameObject("Pooled");
			// The object is activated only after OnlyDeactivate is set, so the component is
			// enabled with the flag already true.
			pooled.SetActive(false);
			pooled.AddComponent<CFX_AutoDestructShuriken>().OnlyDeactivate = true;
			pooled.SetActive(true);
			EngineLoop.RunSeconds(0.6f);
			// While its particle system plays, the object stays active; once stopped, it is
			// deactivated and not destroyed.
			Assert.True(pooled.activeSelf);
			pooled.GetComponent<ParticleSystem>().Stop();
			EngineLoop.RunSeconds(0.6f);
			Assert.False(pooled.activeSelf);

			GameObject single = new GameObject("Single");
			single.AddComponent<CFX_AutoDestructShuriken>().GetComponent<ParticleSystem>().Stop();
			EngineLoop.RunSeconds(0.6f);
			// Without OnlyDeactivate the object is destroyed, and Unity's bool conversion of a
			// destroyed object gives false.
			Assert.False(single);
		}

		[Fact]
		public void RandomGearCreatorWritesGearTheGameLoads()
		{
			string file = Path.Combine(Application.dataPath, "Prefabs", "Resources", "Data", "GearData.txt");
			// The creator overwrites the shipped gear file, so its text is kept here and written
			// back in finally.
			string original = File.ReadAllText(file);
			try
			{
				new GameStart(Path.Combine(Path.GetTempPath(), "garnera" + Guid.NewGuid()));
				// A fixed seed makes the generated gear the same on every run.
				UnityEngine.Random.InitState(3);
				// NumGears is set before the step on which the creator writes its file.
				new GameObject("Creator").AddComponent<RandomGearCreator>().NumGears = 30;
				EngineLoop.Step();
				string[] rows = File.ReadAllText(file).Split('\n', StringSplitOptions.RemoveEmptyEntries);
				Assert.NotEmpty(rows);

				new GameStart(Path.Combine(Path.GetTempPath(), "garnera" + Guid.NewGuid()));
				// A second launch loads the written file: one pool entry per non-empty row, each
				// with 4 to 15 cards of its own rarity.
				Assert.Equal(rows.Length, GachaManager.Instance.GearPool.Count);
				foreach (GearData gear in GachaManager.Instance.GearPool.Values)
				{
					Assert.InRange(gear.Gear.Count, 4, 15);
					Assert.All(gear.Gear, _card => Assert.Equal(gear.Rarity, _card.Rarity));
				}
			}
			finally
			{
				File.WriteAllText(file, original);
			}
		}
	}
}
