/*
 * A store item renderer that also applies the SmallPrint localisation, with argument 1, after the
 * base data is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WyrmTale;

public class SpecialOfferRenderer : ItemRenderer
{
    [SerializeField] private LocalisationDesc SmallPrint;
    
    public override void ProcessData(StoreContentItem data)
    {
        base.ProcessData(data);
        SmallPrint.apply(1);
    }
}
