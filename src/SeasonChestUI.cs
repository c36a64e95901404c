/*
 * Shows the season-number sprite for a chest: season 1 maps to index 0 of seasonNumbers, and
 * out-of-range seasons log an error and leave the image unchanged.
 */
using log4net;
using UnityEngine;
using UnityEngine.UI;
public class SeasonChestUI : ChestUI
	{
		private static readonly ILog logger = LogManager.GetLogger (typeof (SeasonChestUI));

		[SerializeField]
		private Image seasonImage;

		[SerializeField]
		private Sprite[] seasonNumbers;

		public override void Init (ChestCardDefinition chestDef)
		{
			var season = chestDef.season - 1;

			if ((season >= 0) && (season < seasonNumbers.Length))
			{
				seasonImage.sprite = seasonNumbers [season];
			}
			else
			{
				logger.ErrorFormat ("Failed to initialize the season chest");
			}
		}
	}
