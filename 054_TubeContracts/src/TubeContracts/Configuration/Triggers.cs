/*
 * Signal edge triggers, each with a Description attribute holding its display text; the
 * TypeConverter attribute assigns EnumDescriptionTypeConverter to the type.
 */
namespace TubeContracts.Configuration
{
    using System.ComponentModel;

    using TubeContracts.Converter;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum Triggers
    {
        [Description("Rising Edge")]
        RisingEdge,
        [Description("Falling edge")]
        FallingEdge,
        [Description("Both edges")]
        BothEdges,
    }
}
