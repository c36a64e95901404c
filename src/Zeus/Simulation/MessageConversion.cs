using FlatBuffers;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
    /// <summary>
    /// Converts between the simulation's grid vectors and the wire messages' ones.
    /// </summary>
    public static class MessageConversion
    {
        public static GridVector Convert(Zeus.Messaging.GridVector vector)
        {
            return vector == null ? GridVector.zero : new GridVector(vector.X, vector.Y);
        }

        public static Offset<Zeus.Messaging.GridVector> Convert(FlatBufferBuilder builder, GridVector vector)
        {
            return Zeus.Messaging.GridVector.CreateGridVector(builder, vector.x, vector.y);
        }

        /// <summary>
        /// The wire result of a finished game; a game ended any other way counts as a draw.
        /// </summary>
        public static Zeus.Messaging.GameOverResult Convert(GameOverState state)
        {
            switch (state)
            {
                case GameOverState.Faction1Wins:
                    return Zeus.Messaging.GameOverResult.Faction1Wins;
                case GameOverState.Faction2Wins:
                    return Zeus.Messaging.GameOverResult.Faction2Wins;
                default:
                    return Zeus.Messaging.GameOverResult.Draw;
            }
        }

        public static Zeus.Messaging.CollisionLayer Convert(CollisionResolver.CollisionLayer layer)
        {
            return (Zeus.Messaging.CollisionLayer)layer;
        }

        public static CollisionResolver.CollisionLayer Convert(Zeus.Messaging.CollisionLayer layer)
        {
            return (CollisionResolver.CollisionLayer)layer;
        }
    }
}
