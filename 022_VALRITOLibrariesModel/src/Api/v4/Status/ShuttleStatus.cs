/*
 * Rolls module statuses up into counts per severity. TotalCount and PromotedCount each build a new
 * ModuleStatusCount on every read. Both go through Count and differ only in whether parts that are
 * not promoted are skipped. A null Modules gives zero for all four figures.
 */
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Model.Api.v4.Status
{
	public class ShuttleStatus
	{
		public List<ModuleStatus> Modules { get; set; }

		public ModuleStatusCount TotalCount
		{
			get
			{
				return new ModuleStatusCount()
				{
					Information = Modules == null ? 0 : Modules.Sum(m => Count(m.Parts, PartStatusCode.INFORMATION, false)),
					Warning = Modules == null ? 0 : Modules.Sum(m => Count(m.Parts, PartStatusCode.WARNING, false)),
					Error = Modules == null ? 0 : Modules.Sum(m => Count(m.Parts, PartStatusCode.ERROR, false)),
					Critical = Modules == null ? 0 : Modules.Sum(m => Count(m.Parts, PartStatusCode.CRITICAL, false))
				};
			}
		}

		public ModuleStatusCount PromotedCount
		{
			get
			{
				return new ModuleStatusCount()
				{
					Information = Modules == null ? 0 : Modules.Sum(m => Count(m.Parts, PartStatusCode.INFORMATION, true)),
					Warning = Modules == null ? 0 : Modules.Sum(m => Count(m.Parts, PartStatusCode.WARNING, true)),
					Error = Modules == null ? 0 : Modules.Sum(m => Count(m.Parts, PartStatusCode.ERROR, true)),
					Critical = Modules == null ? 0 : Modules.Sum(m => Count(m.Parts, PartStatusCode.CRITICAL, true))
				};
			}
		}

		/// <summary>
		/// Sums the Count of each part whose Status is not NOTHING_TO_MONITOR and has the given
		/// flag set; a null list gives 0. For example, a promoted part with Status ERROR and Count
		/// 4 adds 4 to Error in both totals, while a part that is not promoted adds it only to
		/// TotalCount. Enumerable.Sum throws OverflowException if an int total overflows.
		/// </summary>
		private int Count(List<PartStatus> parts, PartStatusCode type, bool onlyPromoted)
		{
			if (parts == null)
			{
				return 0;
			}

			if (onlyPromoted)
			{
				return parts.Where(p => p.IsPromoted && p.Status != PartStatusCode.NOTHING_TO_MONITOR && p.Status.HasFlag(type)).Sum(p => p.Count);
			}
			else
			{
				return parts.Where(p => p.Status != PartStatusCode.NOTHING_TO_MONITOR && p.Status.HasFlag(type)).Sum(p => p.Count);
			}
		}
	}
}
