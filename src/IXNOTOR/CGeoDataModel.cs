/*
 * Holds two geographic shapes: a point with a radius, stored as floats, and a four-cornered box
 * stored as a longitude/latitude pair for each corner. The box converts to and from a flat
 * eight-number array in one fixed order, longitude before latitude, with corners going clockwise
 * from top-left. Because toArray writes that same order, its output passed back to the array
 * constructor rebuilds the same corners.
 */
namespace IXNOTOR
{
    public class CDataGeoLocation
    {
        public float latitude;
        public float longitude;
        public float radius;
    }


    /// <summary>
    /// A geographical rectangle (because all geographic boxes 
    /// you work with will be rectangular)
    /// </summary>
    public class CGeoRect
    {
        /// <summary>
        /// Leaves all eight coordinates at 0 until they are set through the properties.
        /// </summary>
        public CGeoRect()
        { }


        /// <summary>
        /// Expects at least eight values, paired longitude then latitude for top-left, top-right,
        /// bottom-right and bottom-left; e.g. {2.1, 48.9, 2.5, 48.9, 2.5, 48.7, 2.1, 48.7} puts
        /// top-left at longitude 2.1, latitude 48.9. Fewer than eight values throws
        /// IndexOutOfRangeException, and any values past the eighth are ignored.
        /// </summary>
        public CGeoRect(double[] coord)
        {
            _longitude_topleft = coord[0];
            _latitude_topleft = coord[1];
            _longitude_topright = coord[2];
            _latitude_topright = coord[3];
            _longitude_bottomright = coord[4];
            _latitude_bottomright = coord[5];
            _longitude_bottomleft = coord[6];
            _latitude_bottomleft = coord[7];


        }

        /// <summary>
        /// Each corner is stored on its own, so nothing here keeps the shape rectangular or the
        /// corners in order.
        /// </summary>
        private double _latitude_topleft;
        private double _longitude_topleft;

        private double _latitude_topright;
        private double _longitude_topright;


        private double _latitude_bottomright;
        private double _longitude_bottomright;

        private double _latitude_bottomleft;
        private double _longitude_bottomleft;





        #region Properties

        public double latitude_topleft
        {
            get { return _latitude_topleft; }
            set { _latitude_topleft = value; }
        }

        public double longitude_topleft
        {
            get { return _longitude_topleft; }
            set { _longitude_topleft = value; }
        }

        public double latitude_topright
        {
            get { return _latitude_topright; }
            set { _latitude_topright = value; }
        }

        public double longitude_topright
        {
            get { return _longitude_topright; }
            set { _longitude_topright = value; }
        }

        public double latitude_bottomright
        {
            get { return _latitude_bottomright; }
            set { _latitude_bottomright = value; }
        }

        public double longitude_bottomright
        {
            get { return _longitude_bottomright; }
            set { _longitude_bottomright = value; }
        }

        public double latitude_bottomleft
        {
            get { return _latitude_bottomleft; }
            set { _latitude_bottomleft = value; }
        }

        public double longitude_bottomleft
        {
            get { return _longitude_bottomleft; }
            set { _longitude_bottomleft = value; }
        }

        #endregion

        /// <summary>
        /// Emits the order the array constructor reads, so new CGeoRect(r.toArray()) gives a box
        /// with the same corners as r.
        /// </summary>
        public double[] toArray()
        {
            return new double[] { _longitude_topleft, _latitude_topleft, _longitude_topright, _latitude_topright, _longitude_bottomright, _latitude_bottomright, _longitude_bottomleft, _latitude_bottomleft };

        }

        /// <summary>
        /// Lists values in toArray order; since it is a separate method from ToString, it runs only
        /// when called by name.
        /// </summary>
        public string toString()
        {
            return string.Format("CGeoRect: ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})", _longitude_topleft, _latitude_topleft, _longitude_topright, _latitude_topright, _longitude_bottomright, _latitude_bottomright, _longitude_bottomleft, _latitude_bottomleft);
        }
    }

}
