/*
 * Holds a missile's state in the simulation. Every value is fixed at construction except Position,
 * which is the only property with a public setter. Clone builds a new missile through the
 * constructor with the current values, so the copy starts wherever the original is now.
 */
using System;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class SimMissile : ICloneable
    {
        /// <summary>
        /// initialPosition and position are separate arguments. InitialPosition keeps the launch
        /// point while Position starts at position and can change later.
        /// </summary>
        public SimMissile(int id, GridVector initialPosition, int speed, int damage, Faction faction, GridVector position, int firerId, GridVector targetPosition)
        {
            this.Id = id;
            this.InitialPosition = initialPosition;
            this.Speed = speed;
            this.Damage = damage;
            this.Faction = faction;
            this.Position = position;
            this.FirerId = firerId;
            this.TargetPosition = targetPosition;
        }

        #region Properties

        public int Id
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the only property that code outside the class can change after construction.
        /// </summary>
        public GridVector Position
        {
            get;
            set;
        }

        public int Speed
        {
            get;
            private set;
        }

        public int Damage
        {
            get;
            private set;
        }

        public Faction Faction
        {
            get;
            private set;
        }

        public GridVector InitialPosition
        {
            get;
            private set;
        }

        public GridVector TargetPosition
        {
            get;
            private set;
        }

        public int FirerId
        {
            get;
            private set;
        }

        #endregion

        #region ICloneable implementation

        public object Clone()
        {
            // Passes the current Position together with the unchanged InitialPosition, so a clone
            // taken in mid-flight keeps both points.
            SimMissile newSimMissile = new SimMissile(
                this.Id,
                this.InitialPosition,
                this.Speed,
                this.Damage,
                this.Faction,
                this.Position,
                this.FirerId,
                this.TargetPosition
            );

            return newSimMissile;
        }

        #endregion
    }
}
