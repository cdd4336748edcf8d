/*
 * Walks a song's order list, returning one row of pattern cells per NextRow call together with the
 * current speed and position. GoToOrder resolves the pattern for an order and steps over Skip
 * entries. At End it jumps back into the loop region, or it stops by setting the pattern to null,
 * which Playing reports as false.
 */
using Synorix.NesTracker.Song;

namespace Synorix.NesTracker.Synth
{
	internal class SequencePlayer
	{
		private readonly Pattern[] _patterns;
		private readonly Sequence _sequence;

		private int _nextOrder = 0;
		private int _nextRow = 0;
		private Pattern _nextPattern;
		private int _nextSpeed = 1;

		private bool _loopPlayback = true;

		public SequencePlayer(Sequence seq, Pattern[] patterns, int initialSpeed)
		{
			SetSpeed(initialSpeed);
			_patterns = patterns;
			_sequence = seq;
			GoToOrder(0);
		}

		public bool LoopPlayback
		{
			set { _loopPlayback = value; }
		}

		private bool LoopSong()
		{
			int sequenceValue;

			int loopStart = _sequence.GetLoopStart();
			// Picks the first order from the loop start up to, but not including, the End order
			// that is neither Nop nor Skip. If none is found, the song cannot loop.
			for (int ordNum = loopStart; ordNum < _nextOrder; ordNum++)
			{
				sequenceValue = _sequence.GetValueAt(ordNum); 
				if (sequenceValue != (int)PatternID.Nop && sequenceValue != (int)PatternID.Skip)
				{
					_nextOrder = ordNum;
					return true;
				}				
			}			
			return false;
		}

		public PlayerState NextRow()
		{
			bool cut = false;
			// Needs a current pattern, so this only works while Playing is true.
			PatternCell[] currentCells = new PatternCell[_nextPattern.NumChannels];

			SpeedSetting sp = _nextPattern.GetSpeedUpdate(_nextRow);
			if (sp.IsCut)
			{
				cut = true;
			}
			else if (!sp.IsEmpty)
			{
				SetSpeed(sp.Speed);
			}

			for (int ch = 0; ch < currentCells.Length; ch++)
			{
				currentCells[ch] = _nextPattern.GetCell(ch, _nextRow);
			}

			_nextRow += 1;
			// A cut speed entry ends the pattern after this row. The returned state already points
			// to the next row to play.
			if (_nextRow >= _nextPattern.Length || cut)
				GoToOrder(_nextOrder += 1);

			return new PlayerState(currentCells, _nextSpeed, _nextOrder, _nextRow, _nextPattern);
		}

		public void GoToOrder(int order)
		{
			if (order < 0)
				order = 0;

			_nextOrder = order;

			while (_nextOrder < _sequence.Length)
			{
				int sequenceValue = _sequence.GetValueAt(_nextOrder);
				if (sequenceValue == (int)PatternID.End)
				{
					if (!LoopSong() || !_loopPlayback)
					{
						_nextPattern = null;
						return;
					}
				}

				if (sequenceValue != (int)PatternID.Skip)
				{ // play the pattern
					_nextPattern = _patterns[CurrentPatternNumber];
					_nextRow = 0;
					return;
				}
				_nextOrder += 1;
			}
		}

		public void GoToRow(int row)
		{
			_nextRow = row;
		}

		public bool Playing
		{
			get { return (_nextPattern != null); }
		}

		public Pattern CurrentPattern
		{
			get
			{
				return _nextPattern;
			}
		}

		public void SetSpeed(int speed)
		{
			_nextSpeed = speed;
		}

		public int CurrentPatternNumber
		{
			get { return _sequence.GetValueAt(_nextOrder); }
		}

		public Sequence Sequence
		{
			get { return _sequence; }
		}
	}
}
