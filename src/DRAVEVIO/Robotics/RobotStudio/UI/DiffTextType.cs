using System.Windows;
using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RobotStudio.UI {
	/// <summary>
	/// Diff type. Impact the way the highlighter behaves
	/// </summary>
	public enum DiffTextType {
		/// <summary>
		/// Rapid, Cfg and Xml each set how the highlighter treats that kind of text; Other covers
		/// everything else.
		/// </summary>
		Rapid,
		Cfg,
		Xml,
		Other
	}
}
