// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using Mafi.Core.Entities.Static;

namespace Mafi.Core.Factory.Transports
{
    public enum TransportKind
    {
        Belt,
        Pipe,
    }

    public class TransportProto : StaticEntityProto
    {
        public TransportProto(string id, string name, TransportKind kind) : base(id, name)
        {
            Kind = kind;
        }

        public TransportKind Kind { get; }
    }

    /// <summary>A belt or pipe segment with two ends, each connected to something or loose.</summary>
    public class Transport : StaticEntity, ILayoutEntity
    {
        public Transport(TransportProto proto, Tile2i tile, int height = 0) : base(proto, tile, height) { }

        public bool StartConnected { get; set; }

        public bool EndConnected { get; set; }

        public int ConnectedEndsCount => (StartConnected ? 1 : 0) + (EndConnected ? 1 : 0);
    }

    public class Lift : StaticEntity, ILayoutEntity
    {
        public Lift(StaticEntityProto proto, Tile2i tile, int height = 0) : base(proto, tile, height) { }
    }

    public class Sorter : StaticEntity, ILayoutEntity
    {
        public Sorter(StaticEntityProto proto, Tile2i tile, int height = 0) : base(proto, tile, height) { }
    }

    public class Balancer : StaticEntity, ILayoutEntity
    {
        public Balancer(StaticEntityProto proto, Tile2i tile, int height = 0) : base(proto, tile, height) { }
    }
}

namespace Mafi.Core.Buildings.Offices
{
    public class OfficeBuilding : StaticEntity, ILayoutEntity
    {
        public OfficeBuilding(StaticEntityProto proto, Tile2i tile, int height = 0) : base(proto, tile, height) { }
    }
}

namespace Mafi.Core.Buildings.Settlements
{
    /// <summary>Marks the prototype of a settlement module.</summary>
    public interface ISettlementModuleProto
    {
    }

    /// <summary>Marks the prototype of a settlement square module.</summary>
    public interface ISettlementSquareModuleProto
    {
    }

    public class SettlementDecorationModule : StaticEntity, ILayoutEntity
    {
        public SettlementDecorationModule(StaticEntityProto proto, Tile2i tile, int height = 0) : base(proto, tile, height) { }
    }

    public class SettlementHousingModule : StaticEntity
    {
        public SettlementHousingModule(StaticEntityProto proto, Tile2i tile, int height = 0) : base(proto, tile, height) { }
    }
}

namespace Mafi.Core.Buildings.Storages
{
    public class Storage : StaticEntity
    {
        public Storage(StaticEntityProto proto, Tile2i tile, int height = 0) : base(proto, tile, height) { }
    }
}
