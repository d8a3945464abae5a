// Stand-in for the host's GUISubject node: the entries the host's GUI shares with its modules.
using SoftwarePatterns;

namespace GUISubject
{
	/// <summary>The host GUI's entries.</summary>
	public class GUISubjectNode : SubjectNode
	{
		public static readonly GUISubjectNode Instance = new GUISubjectNode();

		/// <summary>Counts the changes of the Windows Forms colour scheme.</summary>
		public ITSubjectEntry<int> WinFormColorShemeAltered;

		/// <summary>The help page the host is asked to show.</summary>
		public ITSubjectEntry<string> HelpID;

		/// <summary>Whether the host shows its quantification.</summary>
		public ITSubjectEntry<bool> QuantifyActive;

		private GUISubjectNode()
			: base("GUISubject")
		{
			WinFormColorShemeAltered = m_Subject.CreateEntry<int>("WinFormColorShemeAltered", 0);
			HelpID = m_Subject.CreateEntry<string>("HelpID", "");
			QuantifyActive = m_Subject.CreateEntry<bool>("QuantifyActive", false);
		}
	}
}
