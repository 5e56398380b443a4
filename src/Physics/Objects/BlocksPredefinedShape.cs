/*
 * Five block shapes: box, wedge, half wedge, quarter wedge, or custom.
 */
namespace Blocks.Physics.Objects
{
	public enum BlocksPredefinedShape
	{
        Box,
		Wedge,
        HalfWedge,
        QuarterWedge,
		Custom
	}
}
