/*
 * Exception whose ExceptionCodeType tells which stage failed. The wrapping constructor reuses the
 * inner exception's message and keeps that exception as InnerException.
 */
using System;

namespace Zenbetec.CoordTrafo.Exception
    {
	public class CoordTrafoException : System.Exception
		{
		public enum ExceptionCodeType
			{
			ZENBETEC_MAP_NOT_FOUND = 1,
			COORD_SYSTEM_NOT_FOUND = 2,
			READ_PLANPARA_ERROR = 3,
			READ_SRIDS_ERROR = 4,
			INITILISATION_EXCEPTION = 5,
			UNKNOWN_EXCEPTION = 99
			}

		private ExceptionCodeType m_code;

		/// <summary>
		/// The code that classifies the failure.
		/// </summary>
		public ExceptionCodeType Code
			{
			get { return m_code; }
			}

		public CoordTrafoException(ExceptionCodeType code, string reason) : base (reason)
			{
			m_code = code;
			}

		/// <summary>
		/// e must not be null, because e.Message is read before the base constructor runs.
		/// </summary>
		public CoordTrafoException(ExceptionCodeType code, System.Exception e) : base(e.Message, e)
			{
			m_code = code;
			}
		}
	}
