/*
 * Converts coordinates between named maps through the shared CoordTrafo instance, or lists every
 * map when given no arguments. A single point goes through Transform and several through
 * TransformList. On failure it prints the last error message and code to standard error and exits
 * with 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Zenbetec.CoordTrafo.Example
    {
    /// <summary>
    /// With no arguments lists the available maps; with FROM TO x y [x y ...] converts the points
    /// and prints them, one "x y" line each, then the logging protocol.
    /// </summary>
    class Program
        {
        static int Main(string[] args)
            {
            CoordTrafo trafo = CoordTrafo.Instance;

            if (args.Length == 0)
                {
                foreach (string map in trafo.GetAllAvailableMaps())
                    {
                    Console.WriteLine(map);
                    }
                return 0;
                }

            List<double[]> points = new List<double[]>();
            // Pairs start after the two map names, and an unpaired trailing value is dropped: six
            // arguments give two points, and seven still give two.
            for (int i = 2; i + 1 < args.Length; i += 2)
                {
                points.Add(new double[] { double.Parse(args[i], CultureInfo.InvariantCulture), double.Parse(args[i + 1], CultureInfo.InvariantCulture) });
                }

            StringBuilder protocol = new StringBuilder();
            bool ok;
            // Zero points also take the list path.
            if (points.Count == 1)
                {
                ok = trafo.Transform(args[0], points[0], args[1], out double[] point, protocol);
                points = new List<double[]> { point };
                }
            else
                {
                ok = trafo.TransformList(args[0], points, args[1], out points, protocol);
                }

            if (!ok)
                {
                // Message and code come from the instance's last-operation state, so they are read
                // straight after the failed call.
                trafo.LastOperationSuccess(out string message);
                Console.Error.WriteLine(message + " (" + trafo.GetLastError().Code + ")");
                return 1;
                }

            foreach (double[] point in points)
                {
                Console.WriteLine(point[0].ToString(CultureInfo.InvariantCulture) + " " + point[1].ToString(CultureInfo.InvariantCulture));
                }
            Console.Write(protocol);
            return 0;
            }
        }
    }
