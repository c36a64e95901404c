/*
 * Chest view showing one season marker. Init hides every object in SeasonNumbers, then activates
 * the one for the chest's season.
 */
using UnityEngine;

public class SeasonChestView : Zeus.Views.ChestView {
    [SerializeField] private GameObject[] SeasonNumbers;

    public override void Init(ChestCardDefinition chestDef) {
        this.EnableSeasonNumber(chestDef.season);
    }

    private void EnableSeasonNumber(int number) {
        foreach (var numberGo in SeasonNumbers) {
            numberGo.SetActive(false);
        }
        // Seasons are 1-based, so season 1 shows element 0. Seasons out of range leave every
        // marker hidden.
        var index = number - 1;
        if(index >= 0 && index < SeasonNumbers.Length) {
            SeasonNumbers[index].SetActive(true);
        }
    }
}
