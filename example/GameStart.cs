// The scene that Unity would load and the start's commands; the tests drive the game through it too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using HedgehogTeam.EasyTouch;
using TMPro;
using TorvaTec;
using TorvaTec.Story;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	public class GameStart
	{
		public bool Quit { get; private set; }
		public Game Game { get; private set; }

		public GameStart(string _dataPath, bool _debug = false, RuntimePlatform _platform = RuntimePlatform.Android)
		{
			EngineLoop.Reset();
			// A new scene starts with the game's statics unset, as after Unity's domain reload.
			foreach (Type type in typeof(Game).Assembly.GetTypes())
			{
				FieldInfo field = type.GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
				if (field != null && !type.ContainsGenericParameters)
				{
					field.SetValue(null, null);
				}
			}
			Application.persistentDataPath = _dataPath;
			Application.platform = _platform;
			Debug.isDebugBuild = _debug;

			GameObject cameraObject = SceneObject("Main Camera");
			cameraObject.tag = "MainCamera";
			cameraObject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			cameraObject.AddComponent<Camera>();
			cameraObject.AddComponent<GameCamera>();
			cameraObject.AddComponent<AmplifyColorEffect>();

			GameObject gameObject = SceneObject("Game");
			gameObject.AddComponent<SaveGameManager>();
			gameObject.AddComponent<StoryManager>();
			gameObject.AddComponent<AudioSystem>();
			gameObject.AddComponent<GachaManager>();
			gameObject.AddComponent<PlanetSystemDatabase>();
			gameObject.AddComponent<AchievementManager>();
			gameObject.AddComponent<GraphicManager>();
			gameObject.AddComponent<RewardedAds>();
			gameObject.AddComponent<InAppPurchasesManager>();
			Game = gameObject.AddComponent<Game>();
			Game.DifficultyNames = new[] { "Easy", "Normal", "Hard", "Very Hard", "Insane" };

			SceneObject("UI").AddComponent<GameUI>();
			EngineLoop.Step();
		}

		private static GameObject SceneObject(string _name)
		{
			GameObject sceneObject = new GameObject(_name);
			sceneObject.IsPrefabContent = true;
			return sceneObject;
		}

		public string State
		{
			get { return Game.GameFsm.GetStateName(); }
		}

		/// <summary>
		/// Runs one command of the start and at least one frame after it.
		/// </summary>
		public void Run(string _line)
		{
			string[] words = _line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return;
			}
			string arg1 = words.Length > 1 ? words[1] : null;
			string arg2 = words.Length > 2 ? string.Join(" ", words.Skip(2)) : null;
			try
			{
				switch (words[0])
				{
					case "frames": EngineLoop.RunFrames(Math.Max(0, int.Parse(arg1) - 1)); break;
					case "wait": EngineLoop.RunSeconds(Parse(arg1)); break;
					case "key": Input.PressKey((KeyCode)System.Enum.Parse(typeof(KeyCode), arg1)); break;
					case "click": Click(arg1); break;
					case "set": Set(arg1, arg2); break;
					case "call": Call(arg1, arg2); break;
					case "tap": Tap(arg1); break;
					case "swipe": Swipe(arg1, arg2 == null ? 200f : Parse(arg2)); break;
					case "drag": Drag(arg1, arg2); break;
					case "screen": Console.Write(Screen()); break;
					case "quit": Quit = true; return;
					default: Console.WriteLine("unknown command: " + words[0]); break;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + (e.InnerException ?? e).Message);
			}
			EngineLoop.Step();
			Quit |= EngineLoop.QuitRequested;
		}

		private static float Parse(string _text)
		{
			return float.Parse(_text, CultureInfo.InvariantCulture);
		}

		private static T Find<T>(string _name) where T : Component
		{
			T found = UnityEngine.Object.FindObjectsOfType<T>()
				.LastOrDefault(c => c.gameObject.name == _name && c.gameObject.activeInHierarchy);
			if (found == null)
			{
				throw new ArgumentException("no active " + typeof(T).Name + " named " + _name);
			}
			return found;
		}

		private static GameObject FindObject(string _name)
		{
			return Find<Transform>(_name).gameObject;
		}

		public static void Click(string _name)
		{
			Find<Button>(_name).onClick.Invoke();
		}

		public static void Set(string _name, string _value)
		{
			GameObject target = FindObject(_name);
			if (target.GetComponents<Toggle>().Length > 0)
			{
				target.GetComponent<Toggle>().SetIsOnWithoutNotify(bool.Parse(_value));
			}
			else if (target.GetComponents<Slider>().Length > 0)
			{
				target.GetComponent<Slider>().SetValueWithoutNotify(Parse(_value));
			}
			else
			{
				Find<InputField>(_name).text = _value;
			}
		}

		public static void Call(string _method, string _arg)
		{
			int dot = _method.LastIndexOf('.');
			string typeName = _method.Substring(0, dot);
			Type type = typeof(Game).Assembly.GetTypes().First(t => t.Name == typeName || t.FullName == typeName);
			MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
				.First(m => m.Name == _method.Substring(dot + 1) && m.GetParameters().Length == (_arg == null ? 0 : 1));
			object target = null;
			if (!method.IsStatic)
			{
				target = UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().First(c => c.gameObject.activeInHierarchy);
			}
			object[] args = _arg == null ? new object[0] : new[] { Convert(_arg, method.GetParameters()[0].ParameterType) };
			method.Invoke(target, args);
		}

		private static object Convert(string _arg, Type _type)
		{
			if (_type.IsEnum)
			{
				return System.Enum.Parse(_type, _arg);
			}
			return System.Convert.ChangeType(_arg, _type, CultureInfo.InvariantCulture);
		}

		private static Vector3 ScreenPoint(GameObject _target)
		{
			return Camera.main.WorldToScreenPoint(_target.transform.position);
		}

		public static void Tap(string _name)
		{
			GameObject target = _name == null ? null : FindObject(_name);
			Vector2 position = target == null ? new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f) : (Vector2)ScreenPoint(target);
			EasyTouch.RaiseSimpleTap(new Gesture { position = position, pickedObject = target });
		}

		public static void Swipe(string _direction, float _length)
		{
			EasyTouch.SwipeDirection direction = _direction == "left" ? EasyTouch.SwipeDirection.Left : EasyTouch.SwipeDirection.Right;
			Vector2 start = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
			Vector2 end = start + new Vector2(direction == EasyTouch.SwipeDirection.Left ? -_length : _length, 0f);
			EasyTouch.RaiseSwipeEnd(new Gesture { position = end, swipe = direction, swipeLength = _length });
		}

		private static bool IsPoint(string _text, out Vector2 _point)
		{
			string[] parts = _text.Split(',');
			float x, y;
			_point = Vector2.zero;
			if (parts.Length != 2 || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
			    !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				return false;
			}
			_point = new Vector2(x, y);
			return true;
		}

		public static void Drag(string _from, string _to)
		{
			Vector2 start, end;
			GameObject from = IsPoint(_from, out start) ? null : FindObject(_from);
			GameObject to = IsPoint(_to, out end) ? null : FindObject(_to);
			if (from != null && from.GetComponents<MonoBehaviour>().Any(c => c is IPointerDownHandler || c is IBeginDragHandler))
			{
				DragUi(from, to);
				return;
			}
			if (from != null)
			{
				start = ScreenPoint(from);
			}
			if (to != null)
			{
				end = ScreenPoint(to);
			}
			EasyTouch.RaiseTouchStart(new Gesture { position = start, pickedObject = from });
			const int steps = 10;
			for (int i = 1; i <= steps; i++)
			{
				Vector2 position = Vector2.Lerp(start, end, i / (float)steps);
				EasyTouch.RaiseTouchDown(new Gesture { position = position, pickedObject = i == steps ? to : null });
				EngineLoop.Step();
			}
			EasyTouch.RaiseTouchUp(new Gesture { position = end, pickedObject = to });
		}

		private static void DragUi(GameObject _from, GameObject _to)
		{
			Vector2 start = _from.transform.position;
			Vector2 end = _to == null ? start : (Vector2)ScreenPoint(_to);
			PointerEventData data = new PointerEventData(EventSystem.current) { position = start };
			foreach (IPointerDownHandler handler in _from.GetComponents<IPointerDownHandler>())
			{
				handler.OnPointerDown(data);
			}
			foreach (IBeginDragHandler handler in _from.GetComponents<IBeginDragHandler>())
			{
				handler.OnBeginDrag(data);
			}
			EngineLoop.Step();
			data.position = end;
			foreach (IDragHandler handler in _from.GetComponents<IDragHandler>())
			{
				handler.OnDrag(data);
			}
			EngineLoop.Step();
			foreach (IEndDragHandler handler in _from.GetComponents<IEndDragHandler>())
			{
				handler.OnEndDrag(data);
			}
			foreach (IPointerUpHandler handler in _from.GetComponents<IPointerUpHandler>())
			{
				handler.OnPointerUp(data);
			}
		}

		/// <summary>
		/// The state name and the text of every active label, each with its object's name.
		/// </summary>
		public string Screen()
		{
			StringBuilder text = new StringBuilder("state: " + State + "\n");
			foreach (TextMeshProUGUI label in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>())
			{
				text.Append(label.gameObject.name + ": " + label.text + "\n");
			}
			foreach (Text label in UnityEngine.Object.FindObjectsOfType<Text>())
			{
				text.Append(label.gameObject.name + ": " + label.text + "\n");
			}
			return text.ToString();
		}
	}
}
