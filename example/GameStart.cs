// The scene that Unity would load and the start's commands; the tests drive the game through it too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
		/// <summary>
		/// The handlers of the buttons that the start wires as their prefabs would: pressed with
		/// click, so only while the button is interactable.
		/// </summary>
		private static readonly string[] m_buttonHandlers =
		{
			"MainMenuPanel.ShowAchievements", "MainMenuPanel.ShowQuests", "MainMenuPanel.ShowLeaderBoard", "MainMenuPanel.OnGameCenterGooglePlayButton",
			"PlanetSelectionPanel.SendFeedback", "PlanetSelectionPanel.RateGame", "ShopPanel.OnBuyGearWithSoftCurrency", "ShopPanel.OnBuyGearWithHardCurrency",
			"ShopPanel.OnBuyGearViaAds", "ShopPanelPaid.OnBuyGearWithSoftCurrency", "ShopGearReward.OnOkButton"
		};

		public bool Quit { get; private set; }
		public Game Game { get; private set; }
		public UploadServer UploadServer { get; private set; }

		private GameObject m_ui;

		public GameStart(string _dataPath, bool _debug = false, RuntimePlatform _platform = RuntimePlatform.Android)
		{
			// The constructor's steps run in order: statics are cleared first, then the
			// environment values are set, then the scene objects are built; a new GameStart gives
			// a fresh game even in a process that built one before.
			EngineLoop.Reset();
			// A new scene starts with the game's statics unset, as after Unity's domain reload.
			foreach (Type type in typeof(Game).Assembly.GetTypes())
			{
				// Only a static field named m_instance is cleared. Open generic types are skipped
				// because a field of a type with unbound parameters cannot be set.
				FieldInfo field = type.GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
				if (field != null && !type.ContainsGenericParameters)
				{
					field.SetValue(null, null);
				}
			}
			// These values are set before any scene object exists, so the components added below
			// already see the data path, platform and debug flag.
			Application.persistentDataPath = _dataPath;
			Application.platform = _platform;
			Debug.isDebugBuild = _debug;
			// Wire is handed the components that EngineLoop builds from prefabs, so the buttons
			// and the upload addresses are wired the same way the prefabs would wire them.
			EngineLoop.PrefabWiring = Wire;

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

			m_ui = SceneObject("UI");
			m_ui.AddComponent<GameUI>();
			// One frame runs here, so the scene has updated once before the first command is read.
			EngineLoop.Step();
		}

		private static GameObject SceneObject(string _name)
		{
			GameObject sceneObject = new GameObject(_name);
			sceneObject.IsPrefabContent = true;
			return sceneObject;
		}

		/// <summary>
		/// What the prefabs hold beside the placeholders: the buttons that only they wire, the galaxy
		/// scroll rect inside the galaxy selection's group, and the upload addresses.
		/// </summary>
		private void Wire(Component _component)
		{
			// At most one cast succeeds for a component, so only the first matching branch below
			// wires it.
			MainMenuPanel mainMenu = _component as MainMenuPanel;
			PlanetSelectionPanel planetSelection = _component as PlanetSelectionPanel;
			ShopPanel shop = _component as ShopPanel;
			ShopPanelPaid shopPaid = _component as ShopPanelPaid;
			ShopGearReward gearReward = _component as ShopGearReward;
			GarneRa.utility.FileUploader uploader = _component as GarneRa.utility.FileUploader;
			if (mainMenu != null)
			{
				mainMenu.AchievementButton.onClick.AddListener(mainMenu.ShowAchievements);
				mainMenu.QuestButton.onClick.AddListener(mainMenu.ShowQuests);
				mainMenu.LeaderboardButton.onClick.AddListener(mainMenu.ShowLeaderBoard);
				mainMenu.GameCenterGooglePlayButton.onClick.AddListener(mainMenu.OnGameCenterGooglePlayButton);
			}
			else if (planetSelection != null)
			{
				// The scroll rect is moved under the galaxy selection with false, so it keeps its
				// local position, rotation and scale rather than its world ones.
				planetSelection.GalaxyScrollRect.transform.SetParent(planetSelection.GalaxySelection.transform, false);
				planetSelection.FeedbackButton.onClick.AddListener(planetSelection.SendFeedback);
				planetSelection.RateGameButton.onClick.AddListener(planetSelection.RateGame);
			}
			else if (shop != null)
			{
				shop.BuyButtons[ShopPanel.SHOP_ITEM_BASIC_GEAR].onClick.AddListener(shop.OnBuyGearWithSoftCurrency);
				// The hard-currency buttons pass their item index as a string, the form that
				// OnBuyGearWithHardCurrency takes.
				shop.BuyButtons[ShopPanel.SHOP_ITEM_LIEUTENANTS_GEAR].onClick.AddListener(() => shop.OnBuyGearWithHardCurrency(ShopPanel.SHOP_ITEM_LIEUTENANTS_GEAR.ToString()));
				shop.BuyButtons[ShopPanel.SHOP_ITEM_COMMANDERS_GEAR].onClick.AddListener(() => shop.OnBuyGearWithHardCurrency(ShopPanel.SHOP_ITEM_COMMANDERS_GEAR.ToString()));
				shop.ShowAd.onClick.AddListener(shop.OnBuyGearViaAds);
			}
			else if (shopPaid != null)
			{
				foreach (int item in new[] { ShopPanelPaid.SHOP_ITEM_BASIC_GEAR, ShopPanelPaid.SHOP_ITEM_LIEUTENANTS_GEAR, ShopPanelPaid.SHOP_ITEM_COMMANDERS_GEAR })
				{
					// Each loop pass captures its own copy of item, so each button passes the
					// index of its own item rather than the last one.
					shopPaid.BuyButtons[item].onClick.AddListener(() => shopPaid.OnBuyGearWithSoftCurrency(item.ToString()));
				}
			}
			else if (gearReward != null)
			{
				gearReward.OkButton.onClick.AddListener(gearReward.OnOkButton);
			}
			else if (uploader != null)
			{
				// Every uploader shares one UploadServer, created on the first uploader, with its
				// files under Uploads in the persistent data path.
				if (UploadServer == null)
				{
					UploadServer = new UploadServer(Path.Combine(Application.persistentDataPath, "Uploads"));
				}
				uploader.ScriptUrl = UploadServer.ScriptUrl;
				uploader.FileUrl = UploadServer.FileUrl;
			}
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
			// Runs of spaces count as one separator. For example, "set Name  Ann  Lee" gives arg1
			// "Name" and arg2 "Ann Lee", because every word after the second is joined back with
			// single spaces.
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
					// Run steps one more frame after the command, so "frames 5" runs 4 here plus 1
					// below, for 5 in total; "frames 0" and "frames 1" each still run one frame.
					case "frames": EngineLoop.RunFrames(Math.Max(0, int.Parse(arg1) - 1)); break;
					case "wait": EngineLoop.RunSeconds(Parse(arg1)); break;
					case "key": Input.PressKey((KeyCode)System.Enum.Parse(typeof(KeyCode), arg1)); break;
					case "click": Click(arg1); break;
					case "set": Set(arg1, arg2); break;
					case "call": Call(arg1, arg2); break;
					case "pinch": EasyTouch.RaisePinch(new Gesture { deltaPinch = Parse(arg1) }); break;
					case "tap": Tap(arg1); break;
					case "swipe": Swipe(arg1, arg2 == null ? 200f : Parse(arg2)); break;
					case "drag": Drag(arg1, arg2); break;
					case "screen": Console.Write(Screen()); break;
					// Quit returns before the final Step, so no frame runs after it.
					case "quit": Quit = true; return;
					default: Console.WriteLine("unknown command: " + words[0]); break;
				}
			}
			catch (Exception e)
			{
				// A method invoked through reflection wraps its exception, so the inner message is
				// printed when there is one. A failed command is only reported, and the frame
				// below still runs.
				Console.WriteLine("error: " + (e.InnerException ?? e).Message);
			}
			EngineLoop.Step();
			// The game can also ask to quit during a frame; once Quit is true, Program stops
			// reading commands.
			Quit |= EngineLoop.QuitRequested;
		}

		private static float Parse(string _text)
		{
			// The invariant culture makes "0.5" parse the same on every system locale.
			return float.Parse(_text, CultureInfo.InvariantCulture);
		}

		private static T Find<T>(string _name) where T : Component
		{
			// Objects that are inactive in the hierarchy are ignored. When several objects share
			// the name, the last one that FindObjectsOfType returns is used.
			T found = UnityEngine.Object.FindObjectsOfType<T>()
				.LastOrDefault(c => c.gameObject.name == _name && c.gameObject.activeInHierarchy);
			if (found == null)
			{
				// This exception reaches Run's handler, which prints it as an error.
				throw new ArgumentException("no active " + typeof(T).Name + " named " + _name);
			}
			return found;
		}

		private static GameObject FindObject(string _name)
		{
			return Find<Transform>(_name).gameObject;
		}

		/// <summary>
		/// Presses the button as Unity's UI would: only when it is enabled and interactable, and so
		/// is every enabled CanvasGroup above it.
		/// </summary>
		public static void Click(string _name)
		{
			Button button = Find<Button>(_name);
			bool interactable = button.isActiveAndEnabled && button.interactable;
			// The walk starts at the button's own object and goes up to the root. A CanvasGroup
			// blocks the click only while it is enabled and not interactable.
			for (Transform parent = button.transform; parent != null; parent = parent.parent)
			{
				interactable &= parent.gameObject.GetComponents<CanvasGroup>().All(_group => !_group.enabled || _group.interactable);
			}
			if (!interactable)
			{
				// A blocked click is printed rather than thrown, so the command still ends with
				// its frame and no error.
				Console.WriteLine(_name + " is not interactable");
				return;
			}
			button.onClick.Invoke();
		}

		public static void Set(string _name, string _value)
		{
			GameObject target = FindObject(_name);
			// A Toggle is tried first, then a Slider, then an InputField. The two WithoutNotify
			// setters change the value without raising onValueChanged.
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
				// When the object has none of the three components, Find throws for a missing
				// InputField.
				Find<InputField>(_name).text = _value;
			}
		}

		/// <summary>
		/// Invokes what a prefab's button could be wired to: a public method with no parameter or one
		/// string or number parameter, or a panel's Button_* action; not the handler of a wired button.
		/// </summary>
		public static void Call(string _method, string _arg)
		{
			int dot = _method.LastIndexOf('.');
			string typeName = _method.Substring(0, dot);
			// The type may be given by its short or its full name; the first type in the game's
			// assembly that matches is used.
			Type type = typeof(Game).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName);
			if (type == null)
			{
				throw new ArgumentException("no type " + typeName);
			}
			MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == _method.Substring(dot + 1) && m.GetParameters().Length == (_arg == null ? 0 : 1) && Wirable(m)
					&& !m_buttonHandlers.Contains(type.Name + "." + m.Name));
			if (method == null)
			{
				throw new ArgumentException("no button can call " + _method + (_arg == null ? "" : " " + _arg));
			}
			object target = null;
			if (!method.IsStatic)
			{
				// An instance method runs on the first active component of the type.
				target = UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
				if (target == null)
				{
					throw new ArgumentException("no active " + typeName);
				}
			}
			object[] args = _arg == null ? new object[0] : new[] { Convert(_arg, method.GetParameters()[0].ParameterType) };
			method.Invoke(target, args);
		}

		private static bool Wirable(MethodInfo _method)
		{
			ParameterInfo[] parameters = _method.GetParameters();
			if (parameters.Length == 0)
			{
				// A method with no parameter qualifies when it is public, or when it is a Button_*
				// action of any access.
				return _method.IsPublic || _method.Name.StartsWith("Button_");
			}
			TypeCode code = Type.GetTypeCode(parameters[0].ParameterType);
			// The type codes from SByte through Decimal are the numeric types. An enum is excluded
			// because GetTypeCode reports its underlying integer code.
			return _method.IsPublic && !parameters[0].ParameterType.IsEnum && (code == TypeCode.String || code >= TypeCode.SByte && code <= TypeCode.Decimal);
		}

		private static object Convert(string _arg, Type _type)
		{
			// For example, "3" becomes an int and "0.25" becomes a float, both read in the
			// invariant culture.
			return System.Convert.ChangeType(_arg, _type, CultureInfo.InvariantCulture);
		}

		private static Vector3 ScreenPoint(GameObject _target)
		{
			return Camera.main.WorldToScreenPoint(_target.transform.position);
		}

		public static void Tap(string _name)
		{
			GameObject target = _name == null ? null : FindObject(_name);
			// Without a name, the tap lands at the centre of the screen with no picked object.
			Vector2 position = target == null ? new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f) : (Vector2)ScreenPoint(target);
			EasyTouch.RaiseSimpleTap(new Gesture { position = position, pickedObject = target });
		}

		public static void Swipe(string _direction, float _length)
		{
			// Any direction other than "left" swipes right.
			EasyTouch.SwipeDirection direction = _direction == "left" ? EasyTouch.SwipeDirection.Left : EasyTouch.SwipeDirection.Right;
			Vector2 start = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
			Vector2 end = start + new Vector2(direction == EasyTouch.SwipeDirection.Left ? -_length : _length, 0f);
			// Only the end of the swipe is raised: the centre of the screen shifted by the length
			// along x, e.g. 200 to the left from a 1920-wide screen ends at x 760.
			EasyTouch.RaiseSwipeEnd(new Gesture { position = end, swipe = direction, swipeLength = _length });
		}

		private static bool IsPoint(string _text, out Vector2 _point)
		{
			string[] parts = _text.Split(',');
			float x, y;
			_point = Vector2.zero;
			// A point is two invariant numbers separated by a comma, e.g. "12.5,40". Any other
			// text is taken as an object name.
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
			// An object with pointer-down or begin-drag handlers is dragged through the UI event
			// interfaces; anything else is dragged as an EasyTouch touch.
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
			// The touch moves in 10 steps with one frame each. From (0,0) to (100,0) it passes 10,
			// 20, …, 100, and only the last step picks the target.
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
			// The UI object's own position is used as the screen position where the drag starts.
			Vector2 start = _from.transform.position;
			// When the target is a point or absent, the drag ends where it began.
			Vector2 end = _to == null ? start : (Vector2)ScreenPoint(_to);
			// One event data object is passed through the whole gesture: down and begin drag at
			// the start, a frame, drag at the end, another frame, then end drag and up.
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
		/// The state name, the open panels and popups, and the text of every active label, each with its
		/// object's name.
		/// </summary>
		public string Screen()
		{
			StringBuilder text = new StringBuilder("state: " + State + "\n");
			// The open list holds the UI object's direct children that are themselves active, in
			// order.
			text.Append("open: " + string.Join(" ", m_ui.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.gameObject.name)) + "\n");
			// TextMeshPro labels are listed first, then legacy Text labels.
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
