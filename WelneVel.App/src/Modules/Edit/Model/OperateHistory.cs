/*
 * Plain record of one edit operation on a track. The constructor sets only TrackType; the other
 * payload properties stay null until the caller fills whichever apply to its OperateType.
 */
using System;
using System.Collections.Generic;

namespace WelneVel.App.Modules.Edit.Model
{
	public class OperateHistory
	{
		public TrackType TrackType { get; set; }
		public OperateType OperateType { get; set; }

		public BaseTimeModel Removed { get; set; }
		public Tuple<BaseTimeModel, BaseTimeModel> Added { get; set; }
		public Tuple<BaseTimeModel, BaseTimeModel> Modified { get; set; }

		public List<BaseTimeModel> AddedList { get; set; }

		public Dictionary<BaseTimeModel, double> SpeedModifyDic { get; set; }

		public Tuple<int, BaseTimeModel> VideoMoved { get; set; }

		public OperateHistory(TrackType trackType)
		{
			TrackType = trackType;
		}
	}
}
