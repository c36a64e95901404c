using TMPro;
using UnityEngine;

/// <summary>
/// A text label that shows the localised string of its key: on enable, and again whenever Localise is called
/// (after the key or its arguments change).
/// </summary>
public class LocalisedTextMeshPro : TextMeshProUGUI
{
	[SerializeField]
	public string LocalisedKey = string.Empty;

	/// <summary>The arguments the localised string is formatted with.</summary>
	public object[] Params;

	protected override void OnEnable()
	{
		base.OnEnable();
		if (!string.IsNullOrEmpty(LocalisedKey))
		{
			Localise();
		}
	}

	public void Localise()
	{
		if (string.IsNullOrEmpty(LocalisedKey))
		{
			text = string.Empty;
			return;
		}
		text = Params != null && Params.Length > 0
			? LocalisationManager.Instance.LookupString(LocalisedKey, Params)
			: LocalisationManager.Instance.LookupString(LocalisedKey);
	}

	public void Localise(params object[] args)
	{
		Params = args;
		Localise();
	}
}
