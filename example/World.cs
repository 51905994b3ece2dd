using System.Collections.Generic;
using Mafi;
using Mafi.Core.Buildings.Offices;
using Mafi.Core.Buildings.Settlements;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Blueprints;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Prototypes;
using Mafi.Core.Terrain;
using Mafi.Core.Vehicles;

namespace Example
{
    /// <summary>
    /// The small world the host loads for every save: vehicles of several types and variants, machines in
    /// different states, buildings with upgrade tiers, belts and pipes at several heights (some loose), housing,
    /// offices, trees, lifts, sorters, balancers and a building marked for deconstruction. Tile (x, y) is drawn
    /// at screen (8x, 1080 - 8y), y from the top.
    /// </summary>
    public static class World
    {
        public static void Build(DependencyResolver resolver)
        {
            var entities = resolver.Resolve<EntitiesManager>();
            var vehicles = resolver.Resolve<VehiclesManager>();

            // Vehicles: two base types with variants, and one type without.
            var pickup = new DrivingEntityProto("TruckT1", "Pickup");
            // Variant prototypes extend a base id: TruckT1H beside TruckT1, TruckT2Battery beside
            // TruckT2. ExcavatorT1 has no variant.
            var pickupHeavy = new DrivingEntityProto("TruckT1H", "Pickup (heavy)");
            var hauler = new DrivingEntityProto("TruckT2", "Hauler");
            var haulerBattery = new DrivingEntityProto("TruckT2Battery", "Hauler (battery)");
            var excavator = new DrivingEntityProto("ExcavatorT1", "Excavator");
            // Under the mapping above, the depot tile (10, 10) draws at screen (80, 1000).
            vehicles.DepotTile = new Tile2i(10, 10);
            vehicles.AddVehicle(pickup, new Tile2i(20, 20));
            vehicles.AddVehicle(pickupHeavy, new Tile2i(22, 20));
            vehicles.AddVehicle(hauler, new Tile2i(24, 20));
            vehicles.AddVehicle(haulerBattery, new Tile2i(26, 20));
            vehicles.AddVehicle(excavator, new Tile2i(28, 20));
            // The plain pickup prototype is used twice. This second one stands apart at (90, 90),
            // screen (720, 360).
            vehicles.AddVehicle(pickup, new Tile2i(90, 90));

            // Machines in different states.
            var smelter = new StaticEntityProto("SmelterT1", "Smelter") { IsElectricityConsumer = true };
            // Add returns the entity, so its state is set right after registering. The four
            // smelters sit 6 tiles apart on row 100, one per state; the first draws at screen
            // (480, 280).
            entities.Add(new Machine(smelter, new Tile2i(60, 100))).CurrentState = Machine.State.Running;
            entities.Add(new Machine(smelter, new Tile2i(66, 100))).CurrentState = Machine.State.InputsNotAvailable;
            entities.Add(new Machine(smelter, new Tile2i(72, 100))).CurrentState = Machine.State.PowerNotAvailable;
            entities.Add(new Machine(smelter, new Tile2i(78, 100))).CurrentState = Machine.State.Disabled;

            // Storages with three tiers; the top tier cannot be downgraded.
            var storage1 = new StaticEntityProto("StorageT1", "Storage I");
            var storage2 = new StaticEntityProto("StorageT2", "Storage II");
            // Only the top tier is flagged as not downgradable. The chain runs StorageT1 to
            // StorageT2 to StorageT3.
            var storage3 = new StaticEntityProto("StorageT3", "Storage III") { CannotBeDowngraded = true };
            storage1.SetNextTier(storage2);
            storage2.SetNextTier(storage3);
            entities.Add(new Storage(storage1, new Tile2i(100, 20)));
            entities.Add(new Storage(storage2, new Tile2i(106, 20)));
            entities.Add(new Storage(storage3, new Tile2i(112, 20)));
            var marked = entities.Add(new Storage(storage1, new Tile2i(140, 20)));
            // Handed to the construction manager as a deconstruction loaded with the save, so this
            // storage does not start out constructed.
            resolver.Resolve<ConstructionManager>().LoadDeconstruction(marked);

            // Belts and pipes at several heights; two loose stubs.
            var belt1 = new TransportProto("BeltT1", "Belt I", TransportKind.Belt);
            var belt2 = new TransportProto("BeltT2", "Belt II", TransportKind.Belt);
            belt1.SetNextTier(belt2);
            var pipe = new TransportProto("PipeT1", "Pipe", TransportKind.Pipe);
            for (int i = 0; i < 3; i++)
            {
                // Rows at y 60, 64 and 68 get 1, 2 and 3 as the last constructor argument. x steps
                // by 2, giving 150, 152 and 154.
                entities.Add(new Transport(belt1, new Tile2i(150 + 2 * i, 60), 1) { StartConnected = true, EndConnected = true });
                entities.Add(new Transport(belt1, new Tile2i(150 + 2 * i, 64), 2) { StartConnected = true, EndConnected = true });
                entities.Add(new Transport(pipe, new Tile2i(150 + 2 * i, 68), 3) { StartConnected = true, EndConnected = true });
            }
            // The loose belt is connected only at its start; the pipe after it sets neither
            // connection flag.
            entities.Add(new Transport(belt1, new Tile2i(170, 60), 1) { StartConnected = true, EndConnected = false });
            entities.Add(new Transport(pipe, new Tile2i(172, 60), 1));

            // Housing and services, offices, trees, lifts, sorters, balancers.
            var housing = new StaticEntityProto("HousingT1", "Housing I");
            // Housing and the food market share this one category proto.
            var housingCategory = new Proto("housingCategory", "Housing & services");
            housing.Graphics.Categories.Add(new StaticEntityProto.CategoryRef(housingCategory));
            entities.Add(new SettlementHousingModule(housing, new Tile2i(30, 60)));
            var market = new StaticEntityProto("FoodMarket", "Food market");
            market.Graphics.Categories.Add(new StaticEntityProto.CategoryRef(housingCategory));
            entities.Add(new SettlementDecorationModule(market, new Tile2i(36, 60)));
            entities.Add(new OfficeBuilding(new StaticEntityProto("OfficeT1", "Office I"), new Tile2i(42, 60)));
            var trees = resolver.Resolve<TreesManager>();
            trees.AddTree(new Tile2i(50, 30));
            trees.AddTree(new Tile2i(52, 32));
            // Lift, sorter and balancer each get their own prototype, placed 4 tiles apart on row
            // 70 with 1 as the last constructor argument.
            entities.Add(new Lift(new StaticEntityProto("LiftT1", "Lift"), new Tile2i(180, 70), 1));
            entities.Add(new Sorter(new StaticEntityProto("SorterT1", "Sorter"), new Tile2i(184, 70), 1));
            entities.Add(new Balancer(new StaticEntityProto("BalancerT1", "Balancer"), new Tile2i(188, 70), 1));

            // One blueprint: two smelters, one saved as surplus consumer, one not, one with no saved setting.
            resolver.Resolve<BlueprintsLibrary>().Blueprints.Add(new Blueprint
            {
                Name = "Smelters",
                Items = new List<EntityConfigData>
                {
                    new EntityConfigData { Prototype = smelter, Position = new Tile2i(0, 0), IsElectricitySurplusConsumer = true },
                    new EntityConfigData { Prototype = smelter, Position = new Tile2i(6, 0), IsElectricitySurplusConsumer = false },
                    new EntityConfigData { Prototype = smelter, Position = new Tile2i(12, 0) },
                },
            });
        }
    }
}
