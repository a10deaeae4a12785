/*
 * One named map: its EPSG code plus the offsets and scale factors that convert between the map's
 * internal coordinates and the coordinate system's values. All values are fixed at construction.
 */
namespace Zenbetec.CoordTrafo.Map
    {
    class ZenbetecMap
        {
        internal string Name { get; private set; }
        internal int EpsgCode { get; private set; }
        internal double OffsetX { get; private set; }
        internal double OffsetY { get; private set; }
        internal double ScaleX { get; private set; }
        internal double ScaleY { get; private set; }

        internal ZenbetecMap(string name, int epsg, double offsetX, double offsetY, double scaleX, double scaleY)
            {
            this.Name = name;
            this.EpsgCode = epsg;
            this.OffsetX = offsetX;
            this.OffsetY = offsetY;
            this.ScaleX = scaleX;
            this.ScaleY = scaleY;
            }
        }
    }
