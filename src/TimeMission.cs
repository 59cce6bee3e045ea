/*
 * Runs the falling-speed schedule of a time-limit stage. initTimeMission turns the level's option
 * list into a sequence of fast or slow steps, each with an interval count. checkNextPeriod is
 * called once per tick and counts toward the current step's interval. When the interval is
 * reached, it shortens or lengthens fallingTime and moves to the next step. After the last step
 * the mission becomes inactive. checkNextSupply separately reports every third call while the
 * mission is active.
 */
using UnityEngine;

public class TimeMission {
		/// <summary>
		/// Each value pairs a direction with an interval, and the number in the name is the count
		/// that getIntervalTime returns.
		/// </summary>
		private enum IntervalType {
			Fast5 = 0, Fast7, Fast10, Fast15, Fast20, Fast30, Fast45, Fast60, Fast80,
			Slow5, Slow7, Slow10, Slow15, Slow20, Slow30, Slow45, Slow60, Slow80,

			IntervalTypeMax
		}
		private IntervalType[]	scenario = null;
		private int		scenarioIdx = 0;
		/// <summary>
		/// A value of -1 means the current step's interval has not been loaded yet.
		/// </summary>
		private int		scenarioInterval = -1;
		private int		scenarioTick = 0;

		private int		supplyInterval = 3;
		private int		supplyTick = 0;

		private float   fallingTime = 0.8f;
		private float   flushTime = 4f;

		public bool isActive() { return scenario==null?false:true; }

		public void initTimeMission(Level leveldata) {
			// Only TIMELIMIT stages with a non-empty option set get a scenario. In every other
			// case isActive stays false.
			if(leveldata.optionset == null || leveldata.optionset.Length == 0 || Singleton<UIManager>.instance.stageType != "TIMELIMIT")
				return;

			Board board = GameManager.instance.board;

			scenario = new IntervalType[leveldata.optionset.Length];

			for(int i = 0, size =scenario.Length ; i < size ; ++i) {
				scenario[i] = optToIntervalType((OptionType)leveldata.optionset[i]);
			}
		}

		public bool checkNextPeriod() {

			if(isActive() == false)
				return false;

			// The first call only loads the interval and does not count. If Fast5 comes first,
			// calls two to six raise the tick to 5, so the sixth call returns true. Later steps
			// load their interval straight away and fire after exactly that many calls.
			if(scenarioInterval == -1) {
				scenarioInterval = getIntervalTime(scenario[scenarioIdx]);
				return false;
			}

			if(++scenarioTick >= scenarioInterval) {
				UpdateScenario(scenario[scenarioIdx]);

				if(++scenarioIdx >= scenario.Length) {
					// Clearing the scenario makes isActive false, which also stops
					// checkNextSupply.
					scenario = null;
				}
				else {
					scenarioInterval = getIntervalTime(scenario[scenarioIdx]);
				}
				scenarioTick = 0;
				return true;
			}
			return false;
		}

		public bool checkNextSupply() {
			if( isActive()==false)
				return false;

			// With supplyInterval 3, every third call returns true and resets the tick.
			if(++supplyTick < supplyInterval)
				return false;

			supplyTick = 0;
			return true;
		}

		public float getFallingTime() { return fallingTime; }

		public float getFlushTime () { return flushTime; }


		private void setFallingTime(float tm) {
			// A value below 0.25 is ignored and the old time is kept. Starting from 0.8, seven
			// fast steps bring it to about 0.31, and an eighth would give 0.24, which is dropped.
			// Slow steps add 0.07 with no upper limit.
			fallingTime = tm < 0.25f ? fallingTime : tm;
		}

		private void incFallingTime() {
			setFallingTime(fallingTime + 0.07f);
		}

		private void decFallingTime() {
			setFallingTime(fallingTime - 0.07f);
		}

		private void UpdateScenario(IntervalType interval) {
			switch(interval) { 
			case IntervalType.Fast5:
			case IntervalType.Fast7:
			case IntervalType.Fast10:
			case IntervalType.Fast15:
			case IntervalType.Fast20:
			case IntervalType.Fast30:
			case IntervalType.Fast45:
			case IntervalType.Fast60:
			case IntervalType.Fast80:
				decFallingTime();
				break;
			case IntervalType.Slow5:
			case IntervalType.Slow7:
			case IntervalType.Slow10:
			case IntervalType.Slow15:
			case IntervalType.Slow20:
			case IntervalType.Slow30:
			case IntervalType.Slow45:
			case IntervalType.Slow60:
			case IntervalType.Slow80:
				incFallingTime();
				break;
			}
		}

		private int getIntervalTime(IntervalType interval) {
			switch(interval) {
			case IntervalType.Fast5:
				return 5;
			case IntervalType.Fast7:
				return 7;
			case IntervalType.Fast10:
				return 10;
			case IntervalType.Fast15:
				return 15;
			case IntervalType.Fast20:
				return 20;
			case IntervalType.Fast30:
				return 30;
			case IntervalType.Fast45:
				return 45;
			case IntervalType.Fast60:
				return 60;
			case IntervalType.Fast80:
				return 80;

			case IntervalType.Slow5:
				return 5;
			case IntervalType.Slow7:
				return 7;
			case IntervalType.Slow10:
				return 10;
			case IntervalType.Slow15:
				return 15;
			case IntervalType.Slow20:
				return 20;
			case IntervalType.Slow30:
				return 30;
			case IntervalType.Slow45:
				return 45;
			case IntervalType.Slow60:
				return 60;
			case IntervalType.Slow80:
				return 80;
			}
			// IntervalTypeMax, the result for an unmapped option, gets interval 0 and causes no
			// speed change in UpdateScenario. With interval 0, the tick check passes on the very
			// next call.
			return 0;
		}
	

		private IntervalType optToIntervalType(OptionType type) {
			switch(type) { 
				case OptionType.F5		:return IntervalType.Fast5;
				case OptionType.F7		:return IntervalType.Fast7;
				case OptionType.F10		:return IntervalType.Fast10;
				case OptionType.F15		:return IntervalType.Fast15;
				case OptionType.F20		:return IntervalType.Fast20;
				case OptionType.F30		:return IntervalType.Fast30;
				case OptionType.F45		:return IntervalType.Fast45;
				case OptionType.F60		:return IntervalType.Fast60;
				case OptionType.F80		:return IntervalType.Fast80;
				case OptionType.S5		:return IntervalType.Slow5;
				case OptionType.S7		:return IntervalType.Slow7;
				case OptionType.S10		:return IntervalType.Slow10;
				case OptionType.S15		:return IntervalType.Slow15;
				case OptionType.S20		:return IntervalType.Slow20;
				case OptionType.S30		:return IntervalType.Slow30;
				case OptionType.S45		:return IntervalType.Slow45;
				case OptionType.S60		:return IntervalType.Slow60;
				case OptionType.S80		:return IntervalType.Slow80;
			}
			// Any option outside the listed F and S values maps here.
			return IntervalType.IntervalTypeMax;
		}
}
