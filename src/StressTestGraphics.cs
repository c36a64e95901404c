/*
 * Graphics stress test. Buttons choose 2D or 3D mode, and each left click then spawns a random
 * prefab of that kind under a shared container. The new troop ping-pongs horizontally forever.
 * Spawned counts and a frame rate averaged over updateInterval are shown in two text fields.
 * Clicks in None mode spawn nothing, so a switch call is needed before testing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zeus;

public class StressTestGraphics : MonoBehaviour
{
	public enum StressTestCase
	{
		None = 0,	
		Test2D,
		Test3D
	}


	[SerializeField] private Text fpsText;
	[SerializeField] private Text infoText;
	[SerializeField] private float updateInterval = 0.5f;
	[SerializeField] private int targetFPS = 60;

	/// <summary>
	/// accum sums instantaneous FPS samples over the current interval; timeleft starts at 0, so the
	/// first frame reports immediately.
	/// </summary>
	private float accum;
	private int frames;
	private float timeleft;


	private StressTestCase stressTestCase;
	private int totalSpawned2DAssets;
	private int totalSpawned3DAssets;
	private GameObject container;

	[SerializeField]
	private SimTroopView[] prefab2D;
	[SerializeField]
	private SimTroopView[] prefab3D;

	private void Start()
	{
		Application.targetFrameRate = targetFPS;
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			switch (stressTestCase)
			{
				case StressTestCase.Test2D:
					totalSpawned2DAssets++;
					Spawn2DAsset();
					break;
				case StressTestCase.Test3D:
					totalSpawned3DAssets++;
					Spawn3DAsset();
					break;
			}
		}

		UpdateFPS();
	}

	private void Spawn2DAsset()
	{
		SimTroopView instance = Instantiate(prefab2D[Random.Range(0, prefab2D.Length)]);
		if (instance != null)
		{
			SetupSimTroop(instance);
		}
	}

	private void Spawn3DAsset()
	{
		SimTroopView instance = Instantiate(prefab3D[Random.Range(0, prefab3D.Length)]);
		if (instance != null)
		{
			SetupSimTroop(instance);
		}
	}

	private void SetupSimTroop(SimTroopView instance)
	{
		instance.Move(false, true);
		instance.transform.SetParent(container.transform);

		// Start height is random in [-4, 4], and the tween runs 3 seconds each way, where a loop
		// count of -1 repeats it indefinitely.
		float yStart = (-4 + Random.value * 8);
		instance.transform.localPosition = new Vector3(-4, yStart, 0);
		instance.transform.localScale = Vector3.one;
		Vector3 end = new Vector3(4, yStart, 0);
		Tweener tweener = instance.transform.DOMove(end, 3.0f);
		tweener.SetLoops(-1, LoopType.Yoyo);

		// Disabling the view component stops its Unity per-frame callbacks, leaving the tween as
		// the only mover.
		instance.enabled = false;
	}

	private void UpdateFPS()
	{
		timeleft -= Time.deltaTime;
		// Each sample is timeScale / deltaTime. For example, a 0.02 s frame at timeScale 1 adds
		// 50, and the average is accum / frames.
		accum += Time.timeScale / Time.deltaTime;
		++frames;

		// Interval ended - update GUI text and start new interval
		if (timeleft <= 0.0)
		{
			float fps = accum / frames;
			string format = string.Format("{0:F2} FPS", fps);
			fpsText.text = format;
			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;

			UpdateInfo();
		}
	}

	private void UpdateInfo()
	{
		infoText.text = "2D: " + totalSpawned2DAssets + ", 3D: " + totalSpawned3DAssets;
	}

	public void OnSwitchTo2D()
	{
		SwitchToTestCase(StressTestCase.Test2D);
	}

	public void OnSwitchTo3D()
	{
		SwitchToTestCase(StressTestCase.Test3D);
	}

	/// <summary>
	/// Destroying the container removes every spawned troop with it, and a fresh empty container
	/// named for None replaces it.
	/// </summary>
	public void OnClear()
	{
		totalSpawned2DAssets = 0;
		totalSpawned3DAssets = 0;
		stressTestCase = StressTestCase.None;
		if (container != null)
		{
			Destroy(container);
			container = null;
		}

		if (container == null)
		{
			container = new GameObject();
		}
		container.name = "Test Case: " + stressTestCase;
	}

	/// <summary>
	/// An existing container is reused, so switching modes keeps earlier spawns on screen.
	/// </summary>
	private void SwitchToTestCase(StressTestCase testCase)
	{
		stressTestCase = testCase;

		if (container == null)
		{
			container = new GameObject();
		}
		container.name = "Test Case: " + stressTestCase;
	}
}
