// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using System;
using System.Collections.Generic;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Input;
using Mafi.Core.Prototypes;

namespace Mafi.Core.Entities.Dynamic
{
    public class DrivingEntityProto : Proto
    {
        public DrivingEntityProto(string id, string name) : base(id, name) { }
    }

    public abstract class DrivingEntity : Entity, IRenderedEntity
    {
        protected DrivingEntity(DrivingEntityProto proto)
        {
            Prototype = proto;
        }

        public DrivingEntityProto Prototype { get; }
    }
}

namespace Mafi.Core.Vehicles
{
    public class Vehicle : DrivingEntity
    {
        public Vehicle(DrivingEntityProto proto, Tile2i tile) : base(proto)
        {
            GroundPositionTile2i = tile;
        }

        public Tile2i GroundPositionTile2i { get; set; }

        /// <summary>Where the vehicle is driving; null once it has arrived.</summary>
        public Tile2i? TargetTile { get; internal set; }

        /// <summary>Set by a recover command (the vehicle heads to the depot), cleared by a navigate command.</summary>
        public bool IsRecovering { get; internal set; }

        /// <summary>One tile toward the target on each axis.</summary>
        internal void SimStep()
        {
            if (!TargetTile.HasValue) return;
            Tile2i target = TargetTile.Value;
            Tile2i at = GroundPositionTile2i;
            at = new Tile2i(at.X + Math.Sign(target.X - at.X), at.Y + Math.Sign(target.Y - at.Y));
            GroundPositionTile2i = at;
            if (at == target) TargetTile = null;
        }

        public override string ToString()
        {
            return "Vehicle#" + Id.Value + "(" + Prototype?.Id.Value + " @" + GroundPositionTile2i + ")";
        }
    }

    public class VehiclesManager
    {
        private readonly EntitiesManager m_entitiesManager;

        public VehiclesManager(EntitiesManager entitiesManager)
        {
            m_entitiesManager = entitiesManager;
        }

        public IEnumerable<Vehicle> AllVehicles => m_entitiesManager.GetAllEntitiesOfType<Vehicle>();

        /// <summary>Where recovered vehicles go.</summary>
        public Tile2i DepotTile { get; set; }

        public Vehicle AddVehicle(DrivingEntityProto proto, Tile2i tile)
        {
            return m_entitiesManager.Add(new Vehicle(proto, tile));
        }

        internal void SimStep()
        {
            foreach (Vehicle vehicle in AllVehicles)
                vehicle.SimStep();
        }
    }
}

namespace Mafi.Core.Vehicles.Commands
{
    public class NavigateVehicleToPositionCmd : IInputCommand
    {
        public NavigateVehicleToPositionCmd(EntityId vehicleId, Tile2i target)
        {
            VehicleId = vehicleId;
            Target = target;
        }

        public EntityId VehicleId { get; }

        public Tile2i Target { get; }

        public void Apply(DependencyResolver resolver)
        {
            if (!resolver.Resolve<EntitiesManager>().TryGetEntity(VehicleId, out Vehicle vehicle)) return;
            vehicle.TargetTile = Target;
            vehicle.IsRecovering = false;
        }
    }

    public class RecoverVehicleCmd : IInputCommand
    {
        public RecoverVehicleCmd(EntityId vehicleId)
        {
            VehicleId = vehicleId;
        }

        public EntityId VehicleId { get; }

        public void Apply(DependencyResolver resolver)
        {
            if (!resolver.Resolve<EntitiesManager>().TryGetEntity(VehicleId, out Vehicle vehicle)) return;
            vehicle.IsRecovering = true;
            vehicle.TargetTile = resolver.Resolve<VehiclesManager>().DepotTile;
        }
    }
}
