// The host's scene content: what the editor's scene files would hold. Host.BuildScene calls Build
// with the name of the scene that the game loads; the example and the tests use the same content.
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public static class Scenes
{
	public static void Build(string name)
	{
		Debug.LogFormat("[host] scene {0}", name);
		if (name == "UI_Loading")
		{
			new GameObject("LoadingScreen").AddComponent<LoadingScreen>();
		}
		else if (name == "UI_About")
		{
			Activate(Node("AboutMenu", null).AddComponent<AboutMenu>().gameObject);
		}
		else if (name == "UI_ChapterSelect")
		{
			ChapterSelect();
		}
		else if (name.StartsWith("Level"))
		{
			Level(int.Parse(name.Substring(5)));
		}
	}

	/// <summary>
	/// A new object under parent; a root is made inactive, so that its components wake only once
	/// their fields are wired (Activate), as when a scene file is read.
	/// </summary>
	static GameObject Node(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		if (parent == null)
		{
			go.SetActive(false);
		}
		else
		{
			go.transform.parent = parent;
		}
		return go;
	}

	static GameObject Activate(GameObject root)
	{
		root.SetActive(true);
		return root;
	}

	static T Add<T>(string name, Transform parent) where T : Component
	{
		return Node(name, parent).AddComponent<T>();
	}

	static void ChapterSelect()
	{
		GameObject root = Node("ChapterSelectMenu", null);
		ChapterSelectMenu menu = root.AddComponent<ChapterSelectMenu>();
		menu.controller = Add<HorizontalScrollSnap>("Pages", root.transform);
		foreach (string page in new[] { "Prologue", "Chapter1", "Chapter2", "Chapter3", "Bonus", "GrassyHill" })
		{
			Node(page, menu.controller.transform);
		}
		Transform hill = menu.controller.transform.Find("GrassyHill");
		menu.GrassyHill_Locked = Node("Locked", hill);
		menu.GrassyHill_Item1_Owned = Node("Item1_Owned", menu.GrassyHill_Locked.transform);
		menu.GrassyHill_Item2_Owned = Node("Item2_Owned", menu.GrassyHill_Locked.transform);
		menu.GrassyHill_Item3_Owned = Node("Item3_Owned", menu.GrassyHill_Locked.transform);
		menu.GrassyHill_Butterflies = Add<Text>("Butterflies", hill);
		menu.TotalStarsCollected = Add<Text>("TotalStars", root.transform);
		for (int id = 1; id <= 3; id++)
		{
			Transform page = menu.controller.transform.Find("Chapter" + id);
			ChapterSelectMenuChapter chapter = page.gameObject.AddComponent<ChapterSelectMenuChapter>();
			chapter.ChapterId = id;
			chapter.UnlockedPanel = Node("UnlockedPanel", page);
			chapter.LockedPanel = Node("LockedPanel", page);
			chapter.Text_Stars = Add<Text>("Stars", chapter.UnlockedPanel.transform);
			chapter.Chain_Left = Add<Image>("Chain_Left", chapter.LockedPanel.transform);
			chapter.Chain_Right = Add<Image>("Chain_Right", chapter.LockedPanel.transform);
			chapter.Lock = Add<Image>("Lock", chapter.LockedPanel.transform);
			chapter.Locked_Overlay = Add<Image>("Locked_Overlay", chapter.LockedPanel.transform);
			IAPButton button = Add<IAPButton>("PurchaseButton", chapter.LockedPanel.transform);
			button.productId = "chapter" + id;
			button.onPurchaseComplete = chapter.OnPurchaseCompleted;
			button.onPurchaseFailed = chapter.OnPurchaseFailed;
			chapter.PurchaseButton = button.gameObject;
		}
		Activate(root);
	}

	static GameObject Prefab(string name, params Type[] components)
	{
		return Host.Prefab(name, components);
	}

	static GameObject Box(string name, Vector3 position, Vector3 size, int layer, bool trigger)
	{
		GameObject go = new GameObject(name);
		go.layer = layer;
		go.transform.position = position;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = trigger;
		return go;
	}

	static Transform Point(string name, Vector3 position)
	{
		Transform point = new GameObject(name).transform;
		point.position = position;
		return point;
	}

	static Renderer Model(string name, Transform parent)
	{
		return Add<MeshRenderer>(name, parent);
	}

	/// <summary>
	/// A level: camera, level script, line drawer, the player rig at the origin facing +z, walls on
	/// both sides of the way, and the finish pad ahead. Every level but the prologue's has a guard
	/// patrolling the way between the player and the pad.
	/// </summary>
	static void Level(int sceneId)
	{
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraController>();

		new GameObject("LevelScript").AddComponent<LevelScript>();

		GameObject drawer = Node("LineDrawer", null);
		drawer.AddComponent<LineDrawer>().CamTarget = Model("CamTarget", drawer.transform).gameObject;
		Activate(drawer);

		GameObject rig = Node("Player", null);
		CharacterController cc = rig.AddComponent<CharacterController>();
		cc.center = new Vector3(0, 1, 0);
		CEPlayer player = rig.AddComponent<CEPlayer>();
		Transform critter = Node("Critter", rig.transform).transform;
		critter.gameObject.AddComponent<Animation>();
		player.PrimaryCritterRenderer = Model("Body", critter);
		player.BaseCritterMaterial = player.PrimaryCritterRenderer.sharedMaterial;
		player.Helmet = Model("Helmet", critter).gameObject;
		foreach (string form in new[] { "Hulk", "MightyMuck" })
		{
			GameObject model = Node(form, rig.transform);
			model.AddComponent<Animation>();
			Model("Body", model.transform);
		}
		Node("Trailbone", rig.transform);
		player.TriforceBone = Node("TriforceBone", rig.transform).transform;
		player.ZapBone = Node("ZapBone", rig.transform).transform;
		player.WelkHat = Model("WelkHat", critter);
		player.pHulkHit = Prefab("HulkHit");
		player.pGaseous = Prefab("Gaseous", typeof(MeshRenderer));
		player.pZap = Prefab("Zap");
		player.MeltingCritterPrefab = Prefab("MeltingCritter");
		player.SlicedCritterPrefab = Prefab("SlicedCritter");
		player.CritterSplatPrefab = Prefab("CritterSplat");
		Activate(rig);

		Box("Wall_Left", new Vector3(-6, 1, 15), new Vector3(1, 2, 40), REGame.CollisionLayer, false);
		Box("Wall_Right", new Vector3(6, 1, 15), new Vector3(1, 2, 40), REGame.CollisionLayer, false);
		GameObject pad = Box("FinishPad", new Vector3(0, 1, sceneId == 0 ? 10 : 30), new Vector3(4, 2, 4), 0, true);
		pad.tag = "FinishPoint";
		pad.AddComponent<FinishPadTrigger>();

		if (sceneId != 0)
		{
			GameObject go = Node("WelkGuard", null);
			go.transform.position = new Vector3(0, 0, 14);
			go.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
			go.AddComponent<Animation>();
			NPC_WelkGuard guard = go.AddComponent<NPC_WelkGuard>();
			guard.Shadow = Add<MeshRenderer>("Shadow", go.transform);
			guard.Waypoints = new[] { Point("Waypoint1", new Vector3(0, 0, 8)), Point("Waypoint2", new Vector3(0, 0, 20)) };
			guard.pAlerted = Prefab("Alerted");
			guard.pConfused = Prefab("Confused");
			guard.pAttack = Prefab("Attack");
			Activate(go);
		}
	}
}

/// <summary>
/// The loading screen: it boots the backend, and boots it again once a shutdown has taken effect.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
	void Update()
	{
		if (!ServerManager.Initialized)
		{
			ServerManager.Init();
		}
	}
}
