// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Prototypes;
using Mafi.Unity.UiToolkit.Component;
using UnityEngine;

namespace Mafi.Unity.UiToolkit.Library
{
    /// <summary>Shows a texture.</summary>
    public class Img : UiComponent
    {
        public Img(Texture2D texture)
        {
            Texture = texture;
        }

        public Texture2D Texture { get; }
    }

    /// <summary>Shows the icon of a proto.</summary>
    public class Icon : UiComponent
    {
        public Icon(Proto proto, bool withTooltip, bool small)
        {
            Proto = proto;
            if (withTooltip)
            {
                RootElement.tooltip = proto.Strings.Name.TranslatedString;
            }
        }

        public Proto Proto { get; }
    }

    /// <summary>Shows the icon of a vehicle type, or nothing.</summary>
    public class VehicleIcon : UiComponent
    {
        public DrivingEntityProto Proto { get; private set; }

        public bool FuelIconOnSide { get; private set; }

        public VehicleIcon OffsetFuelIconToSide()
        {
            FuelIconOnSide = true;
            return this;
        }

        public VehicleIcon Value(Option<DrivingEntityProto> proto, bool playAnimation = false)
        {
            Proto = proto.HasValue ? proto.Value : null;
            return this;
        }
    }
}
