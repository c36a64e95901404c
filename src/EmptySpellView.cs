/*
 * Targeted spell view whose sole change is turning off the ground effect.
 */
using Zeus;

public class EmptySpellView : TargetedSpellView {

    public override bool IsGroundEffectEnabled { get { return false; } }
}
