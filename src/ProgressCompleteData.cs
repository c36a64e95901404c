using System;
using UnityEngine;

/// <summary>
/// What a quest notification's progress bar shows once the progress is complete, serialized in the inspector.
/// </summary>
[Serializable]
public class ProgressCompleteData {
	public Sprite progressBar;
	public ParticleSystem particleEffect;
}
