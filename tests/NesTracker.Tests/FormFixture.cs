using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Synorix.NesTracker.Tests
{
	/// <summary>
	/// The main form, made once: the cells and panels reach it through NesTracker.Instance.
	/// </summary>
	public class FormFixture
	{
		public readonly NesTracker Form = new NesTracker("");

		internal T Get<T>(string field)
		{
			return (T)typeof(NesTracker).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}
	}

	[CollectionDefinition("Form")]
	public class FormCollection : ICollectionFixture<FormFixture> { }

	/// <summary>
	/// A pattern editor fed keys the way Windows Forms hands them on: command keys first.
	/// </summary>
	internal class KeyedPatternEditor : PatternEditor
	{
		public void Press(params Keys[] keys)
		{
			foreach (Keys k in keys)
			{
				Message m = new Message();
				if (!ProcessCmdKey(ref m, k))
					OnKeyDown(new KeyEventArgs(k));
			}
		}
	}
}
