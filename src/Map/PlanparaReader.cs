/*
 * Parses the embedded planpara resource into ZenbetecMap entries. Text after ';' or '#' is cut
 * from each line. Every bracketed header closes the previous section, passes its parameters to the
 * repository if they are complete, and starts a fresh MapParameters. Only "[Plan name]" headers
 * set a name, and key=value lines count only once a name is set, so other sections are skipped.
 * The last section is flushed after the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Zenbetec.CoordTrafo.Exception;
using Zenbetec.CoordTrafo.resource;

namespace Zenbetec.CoordTrafo.Map
    {
    class PlanparaReader
        {
        private static char[] COMMENT_CHARS = new char[] { ';', '#' };
        /// <summary>
        /// Captures everything between "[Plan " and the closing bracket, e.g. "[Plan DIVA4]" gives
        /// "DIVA4".
        /// </summary>
        private static Regex PLAN_REGEX = new Regex(@"\[Plan (?<PLANNAME>.+)\]"); // \[Plan (?<PLANNAME>.+)\]
        /// <summary>
        /// Matches any bracketed header and marks a section boundary, whether or not it is a plan.
        /// </summary>
        private static Regex HEADER_REGEX = new Regex(@"\[.+\]"); // \[.+\]


        /// <summary>
        /// reads the maps of the embedded planpara resource
        /// </summary>
        /// <param name="protocol"></param>
        internal void ReadPlanpara(params StringBuilder[] protocol)
            {
            // CR and LF are both separators, and empty entries are dropped, so CRLF endings and
            // blank lines produce no entries.
            List<string> lines = new List<string>(Resource.planpara2_diva4.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            // Throws only when the resource has no non-empty line at all.
            if (lines.Count < 1)
                {
                // programming error
                throw new CoordTrafoException(CoordTrafoException.ExceptionCodeType.READ_PLANPARA_ERROR, "planpara resource invalid");
                }

            MapParameters parameters = null;

		    foreach (string lineWithComment in lines)
			    {
                string line = lineWithComment;
                // E.g. "GKOffsetX = 5 ; note" is reduced to "GKOffsetX = 5 ".
                int commentBegin = line.IndexOfAny(PlanparaReader.COMMENT_CHARS);
                if (commentBegin > -1)
                    {
                    line = line.Substring(0, commentBegin);
                    }

			    Match match = HEADER_REGEX.Match(line);
			    if (match.Success)
				    {
				    // On the first header parameters is still null, and
				    // AddMapToRepositoryIfPossible ignores it.
				    this.AddMapToRepositoryIfPossible(parameters, protocol);

				    parameters = new MapParameters();
				    }

                match = PLAN_REGEX.Match(line);
			    if (match.Success)
				    {
				    // parameters is non-null here, because any PLAN_REGEX match also matched
				    // HEADER_REGEX above and created it.
				    parameters.Name = match.Groups["PLANNAME"].Captures[0].Value;
				    }
			    else if (parameters != null && parameters.Name != null && line.IndexOf("=") != 0)
				    {
				    // Lines that start with '=' are skipped. The split is on every '=', so a line
				    // can give more than two parts.
				    string[] keyValue = line.Split('=');
				    if (keyValue.Length >= 2)
					    {
					    string key = keyValue[0].Trim();
					    string value = keyValue[1].Trim();

                        bool ok = true;

                        try
                            {
                            switch (key)
                                {
                                // PROJ4Init reads the third part, e.g. "PROJ4Init =
                                // init=epsg:31468" gives "epsg:31468", and the text after its
                                // colon is parsed as 31468.
                                case "PROJ4Init":
                                    {
                                    // With only two parts, keyValue[2] throws, and the catch below
                                    // discards the section.
                                    int epsgBegin = keyValue[2].IndexOf(':');
                                    parameters.Epsg = int.Parse(keyValue[2].Substring(epsgBegin + 1));
                                    break;
                                    }

                                case "GKOffsetX":
                                    {
                                    // The resource is fixed, so its numbers are read culture-free.
                                    parameters.OffsetX = double.Parse(value, CultureInfo.InvariantCulture);
                                    break;
                                    }

                                case "GKOffsetY":
                                    {
                                    parameters.OffsetY = double.Parse(value, CultureInfo.InvariantCulture);
                                    break;
                                    }

                                case "GKMasstabX":
                                    {
                                    parameters.ScaleX = double.Parse(value, CultureInfo.InvariantCulture);
                                    break;
                                    }

                                case "GKMasstabY":
                                    {
                                    parameters.ScaleY = double.Parse(value, CultureInfo.InvariantCulture);
                                    break;
                                    }

                                // Unknown keys are ignored.
                                default:
                                    {
                                    break;
                                    }
                                }
                            }
                        catch (System.Exception)
                            {
                            // Any parse or index failure for this line lands here.
                            ok = false;
                            }

                        // A fresh MapParameters has no name, so the rest of this section is
                        // ignored and the map is never added.
                        if (!ok)
                            {
                            // conversions failed
                            parameters = new MapParameters();
                            }
				        }
			        }
			    }

		    // Flushes the final section, which has no following header to close it.
		    AddMapToRepositoryIfPossible(parameters, protocol);
		    }

        private void AddMapToRepositoryIfPossible(PlanparaReader.MapParameters parameters, params StringBuilder[] protocol)
            {
		    // Complete requires a name, an EPSG code and both offsets; the scales keep their
		    // default of 1 when the keys are absent.
		    if (parameters != null && parameters.Complete())
			    {
			    ZenbetecMap plan = new ZenbetecMap(parameters.Name, parameters.Epsg, parameters.OffsetX, parameters.OffsetY, parameters.ScaleX, parameters.ScaleY);
                ZenbetecMapRepository.AddMap(plan);

                Protocol.Append("adding map " + plan.Name, protocol);
                }
            }

        /// <summary>
        /// Collects one section's values; int.MinValue and double.MinValue mark values not yet
        /// read.
        /// </summary>
        class MapParameters
            {
            internal MapParameters()
                {
                this.Name = null;
                this.Epsg = int.MinValue;
                this.OffsetX = double.MinValue;
                this.OffsetY = double.MinValue;
                // Default scales of 1 leave coordinates unscaled when no GKMasstab keys are given.
                this.ScaleX = 1;
                this.ScaleY = 1;
                }

            internal bool Complete()
                {
                return (this.Name != null && this.Epsg != int.MinValue && this.OffsetX != double.MinValue && this.OffsetY != double.MinValue);
                }

            internal string Name;
            internal int Epsg;
            internal double OffsetX;
            internal double OffsetY;
            internal double ScaleX;
            internal double ScaleY;
            }   // class

        }   // class
    }   // namespace
