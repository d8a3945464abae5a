// Stand-in for the maker's SoftwarePatterns library: subjects with typed entries and the
// observers that register for them. A change recorded by Set is delivered by Update: each
// observer with a changed registered entry gets its UpdateEvent once per round; what an
// observer changes in its own UpdateEvent goes to the others only. Entries keep
// copies of cloneable values (Reference gives the kept object itself); setting a value type
// or string, or a list of them, equal to the current one records no change.
using System;
using System.Collections.Generic;

namespace SoftwarePatterns
{
	/// <summary>Handler of an observer's update event.</summary>
	public delegate void ObserverUpdateHandler(object sender, EventArgs e);

	/// <summary>An entry as every observer sees it.</summary>
	public interface ISubjectEntryReadOnly
	{
		uint ID { get; }
		string Name { get; }
		object Get();
	}

	/// <summary>An untyped writable entry.</summary>
	public interface ISubjectEntry : ISubjectEntryReadOnly
	{
		void Set(object value);
	}

	/// <summary>A typed entry that can only be read.</summary>
	public interface ITSubjectEntryReadOnly<T> : ISubjectEntryReadOnly
	{
		new T Get();
		T Value { get; }
		/// <summary>The kept object itself, not a copy.</summary>
		T Reference { get; }
	}

	/// <summary>A typed writable entry.</summary>
	public interface ITSubjectEntry<T> : ITSubjectEntryReadOnly<T>, ISubjectEntry
	{
		void Set(T value);
		new T Value { get; set; }
	}

	/// <summary>A named group of entries; disposing it detaches its entries from their observers.</summary>
	public interface ISubject : IDisposable
	{
		string Name { get; }
		ITSubjectEntry<T> CreateEntry<T>(string name, T defaultValue);
	}

	/// <summary>Receives the changes of the entries it registered for.</summary>
	public interface IObserver : IDisposable
	{
		event ObserverUpdateHandler UpdateEvent;
		void Register(ISubjectEntryReadOnly entry);
		void UnRegister(ISubjectEntryReadOnly entry);
		bool HasEntryChanged(ISubjectEntryReadOnly entry);
		void Update();
	}

	/// <summary>Creates subjects and observers and delivers the pending changes.</summary>
	public static class SubjectManager
	{
		private static readonly List<Observer> s_Observers = new List<Observer>();
		private static uint s_NextEntryID = 1;
		private static bool s_Updating;

		public static ISubject CreateSubject(string name)
		{
			return new Subject(name);
		}

		public static IObserver CreateObserver(string name)
		{
			Observer observer = new Observer(name);
			s_Observers.Add(observer);
			return observer;
		}

		/// <summary>
		/// Delivers the pending changes, round after round, until no observer has one.
		/// An Update called from inside a handler returns at once.
		/// </summary>
		public static void Update()
		{
			if (s_Updating)
				return;
			s_Updating = true;
			try
			{
				List<Observer> pending;
				while ((pending = s_Observers.FindAll(o => o.HasPending)).Count > 0)
				{
					foreach (Observer observer in pending)
					{
						if (observer.HasPending)
							observer.Deliver();
					}
				}
			}
			finally
			{
				s_Updating = false;
			}
		}

		internal static uint NextEntryID()
		{
			return s_NextEntryID++;
		}

		internal static void Remove(Observer observer)
		{
			s_Observers.Remove(observer);
		}

		private class Subject : ISubject
		{
			private readonly List<SubjectEntryBase> m_Entries = new List<SubjectEntryBase>();

			public Subject(string name)
			{
				Name = name;
			}

			public string Name { get; private set; }

			public ITSubjectEntry<T> CreateEntry<T>(string name, T defaultValue)
			{
				SubjectEntry<T> entry = new SubjectEntry<T>(Name + "." + name, defaultValue);
				m_Entries.Add(entry);
				return entry;
			}

			public void Dispose()
			{
				foreach (SubjectEntryBase entry in m_Entries)
				{
					foreach (Observer observer in entry.Observers.ToArray())
						observer.UnRegister((ISubjectEntryReadOnly)entry);
				}
			}
		}
	}

	internal abstract class SubjectEntryBase
	{
		internal readonly List<Observer> Observers = new List<Observer>();

		/// <summary>Records a change for every observer registered for this entry.</summary>
		protected void Changed()
		{
			foreach (Observer observer in Observers.ToArray())
				observer.MarkChanged((ISubjectEntryReadOnly)this);
		}
	}

	internal class SubjectEntry<T> : SubjectEntryBase, ITSubjectEntry<T>
	{
		private T m_Value;

		public SubjectEntry(string name, T defaultValue)
		{
			Name = name;
			ID = SubjectManager.NextEntryID();
			m_Value = Copy(defaultValue);
		}

		public uint ID { get; private set; }
		public string Name { get; private set; }

		public T Get() { return Copy(m_Value); }
		object ISubjectEntryReadOnly.Get() { return Get(); }

		public T Reference { get { return m_Value; } }

		public void Set(T value)
		{
			bool unchanged = SameValue(m_Value, value);
			m_Value = Copy(value);
			if (!unchanged)
				Changed();
		}

		/// <summary>Equal value types or strings, or two lists of equal value types or strings.</summary>
		private static bool SameValue(object current, object value)
		{
			if (value is ValueType || value is string)
				return Equals(current, value);
			System.Collections.IList a = current as System.Collections.IList, b = value as System.Collections.IList;
			if (a == null || b == null || a == b || a.Count != b.Count)
				return false;
			for (int i = 0; i < a.Count; i++)
			{
				if (!(b[i] is ValueType || b[i] is string) || !Equals(a[i], b[i]))
					return false;
			}
			return true;
		}

		private static T Copy(T value)
		{
			ICloneable cloneable = value as ICloneable;
			return cloneable != null ? (T)cloneable.Clone() : value;
		}

		void ISubjectEntry.Set(object value) { Set((T)value); }

		public T Value
		{
			get { return Get(); }
			set { Set(value); }
		}

		public override string ToString() { return Name + "=" + m_Value; }
	}

	internal class Observer : IObserver
	{
		/// <summary>The observer whose UpdateEvent runs.</summary>
		private static Observer s_Delivering;
		private readonly string m_Name;
		private readonly List<ISubjectEntryReadOnly> m_Registered = new List<ISubjectEntryReadOnly>();
		private HashSet<ISubjectEntryReadOnly> m_Pending = new HashSet<ISubjectEntryReadOnly>();
		private HashSet<ISubjectEntryReadOnly> m_Changed = new HashSet<ISubjectEntryReadOnly>();

		public Observer(string name)
		{
			m_Name = name;
		}

		public event ObserverUpdateHandler UpdateEvent;

		internal bool HasPending { get { return m_Pending.Count > 0; } }

		public void Register(ISubjectEntryReadOnly entry)
		{
			SubjectEntryBase e = entry as SubjectEntryBase;
			if (e == null || m_Registered.Contains(entry))
				return;
			m_Registered.Add(entry);
			e.Observers.Add(this);
		}

		public void UnRegister(ISubjectEntryReadOnly entry)
		{
			SubjectEntryBase e = entry as SubjectEntryBase;
			if (e == null)
				return;
			m_Registered.Remove(entry);
			m_Pending.Remove(entry);
			e.Observers.Remove(this);
		}

		public bool HasEntryChanged(ISubjectEntryReadOnly entry)
		{
			return entry != null && m_Changed.Contains(entry);
		}

		public void Update()
		{
			SubjectManager.Update();
		}

		/// <summary>Records a change, unless the observer made it in its own UpdateEvent.</summary>
		internal void MarkChanged(ISubjectEntryReadOnly entry)
		{
			if (this != s_Delivering)
				m_Pending.Add(entry);
		}

		internal void Deliver()
		{
			m_Changed = m_Pending;
			m_Pending = new HashSet<ISubjectEntryReadOnly>();
			Observer delivering = s_Delivering;
			s_Delivering = this;
			try
			{
				if (UpdateEvent != null)
					UpdateEvent(this, EventArgs.Empty);
			}
			finally
			{
				s_Delivering = delivering;
				m_Changed = new HashSet<ISubjectEntryReadOnly>();
			}
		}

		public void Dispose()
		{
			foreach (ISubjectEntryReadOnly entry in m_Registered.ToArray())
				UnRegister(entry);
			m_Pending.Clear();
			SubjectManager.Remove(this);
		}

		public override string ToString() { return m_Name; }
	}

	/// <summary>Base of a named group of entries.</summary>
	public class SubjectNode
	{
		protected ISubject m_Subject;

		public SubjectNode(string name)
		{
			m_Subject = SubjectManager.CreateSubject(name);
		}

		public ISubject Subject { get { return m_Subject; } }
	}

	/// <summary>Keeps an observer registered for a changing list of entries.</summary>
	public class SubjectEntryListHelper
	{
		private readonly IObserver m_Observer;
		private readonly List<ISubjectEntryReadOnly> m_Entries = new List<ISubjectEntryReadOnly>();

		public SubjectEntryListHelper(IObserver observer)
		{
			m_Observer = observer;
		}

		/// <summary>Registers the entries of the list and unregisters those no longer in it.</summary>
		public void UpdateEntryList(System.Collections.IList entries)
		{
			foreach (ISubjectEntryReadOnly entry in m_Entries)
			{
				if (!entries.Contains(entry))
					m_Observer.UnRegister(entry);
			}
			m_Entries.Clear();
			foreach (ISubjectEntryReadOnly entry in entries)
			{
				m_Entries.Add(entry);
				m_Observer.Register(entry);
			}
		}

		/// <summary>Whether one of the listed entries is among the observer's changes.</summary>
		public bool HasOneEntryChanged()
		{
			return m_Entries.Exists(m_Observer.HasEntryChanged);
		}
	}

	/// <summary>Measures the time since its start, in seconds.</summary>
	public class HiResTimer
	{
		private readonly System.Diagnostics.Stopwatch m_Watch = System.Diagnostics.Stopwatch.StartNew();

		public void Start()
		{
			m_Watch.Restart();
		}

		public double CurrentTime()
		{
			return m_Watch.Elapsed.TotalSeconds;
		}
	}

	/// <summary>Collects exceptions and writes them to the trace output.</summary>
	public class DebugTracer
	{
		private readonly List<string> m_Lines = new List<string>();

		public void Write(Exception ex)
		{
			m_Lines.Add(ex.ToString());
		}

		public void Trace()
		{
			foreach (string line in m_Lines)
				System.Diagnostics.Trace.WriteLine(line);
			m_Lines.Clear();
		}
	}
}
