/*
 * Movement component advanced each tick, exposing speed with a bonus, flyer status, directions and
 * displacement, plus the collision hooks ICollisionEntity also declares.
 */
namespace Zeus.Simulation
{
    public interface IMovement : ITickable
    {
        /// <summary>
        /// The freeze length is counted in simulation ticks.
        /// </summary>
        void StopForTicks(int ticksFrozen);
        BonusValue SpeedBonus { get; set; }
        GridVector InitialPosition { get; set; }
        float GetSpeed();

        void MoveFromExternalSource(GridVector displacement);
        void ResolveFullSpeedAfterImmovableCollision();
        bool IsFlyer { get; }

        GridVector GetMovementDirection();
        GridVector GetCurrentMovementDirection();

        GridVector GetDisplacement();
    }
}
