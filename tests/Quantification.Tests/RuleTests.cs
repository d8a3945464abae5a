/*
 * Tests for two shared rule classes. TableMergeEvaluator lays several tables into one list of
 * rows. The subject/observer manager keeps entry changes until SubjectManager.Update delivers
 * them, once per round, to the observers registered on those entries. The observer tests record or
 * count UpdateEvent calls across Update rounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonDataStructures;
using SoftwarePatterns;
using Xunit;
using static Quantification.Tests.TestHelpers;

namespace Quantification.Tests
{
	public class RuleTests
	{
		[Fact]
		public void TableMerging_SharesRowsOfEqualTables_AndAppendsOthers()
		{
			Table first = Statistics(1, 2);
			Table second = Statistics(3, 4);
			// Same row names as first, but in µm. Rows only merge when both name and unit match,
			// so these rows are appended.
			Table otherUnit = Statistics(5, 6, "µm");
			Table pearson = new Table("Colocalization");
			pearson.Add("Pearson", 0.5, "");

			var evaluator = new TableMergeEvaluator();
			evaluator.Analyse(new ArrayList { first, pearson, second, otherUnit });

			Assert.Equal(new[] { "Mean [a.u.]", "Maximum [a.u.]", "Pearson", "Mean [µm]", "Maximum [µm]" },
				evaluator.NameUnitList.ConvertAll(n => n.Name));
			// second has the same names and units as first, so it starts at row 0 and adds
			// nothing. pearson came before it and added row 2, and otherUnit's two rows follow at
			// 3 and 4.
			Assert.Equal(0, evaluator.GetStartRow(second));
			Assert.Equal(2, evaluator.GetStartRow(pearson));
			Assert.Equal(3, evaluator.GetStartRow(otherUnit));
		}

		[Fact]
		public void ObserverUpdates_ComeOncePerRound_WithTheChangedEntriesOnly()
		{
			ISubject subject = SubjectManager.CreateSubject("RuleTest");
			ITSubjectEntry<int> a = subject.CreateEntry("A", 0);
			ITSubjectEntry<int> b = subject.CreateEntry("B", 0);
			IObserver first = SubjectManager.CreateObserver("First");
			IObserver second = SubjectManager.CreateObserver("Second");
			first.Register(a);
			first.Register(b);
			second.Register(b);
			var seen = new List<string>();
			first.UpdateEvent += delegate
			{
				seen.Add("first:" + first.HasEntryChanged(a) + "," + first.HasEntryChanged(b));
				first.Update(); // no recursion
				if (first.HasEntryChanged(a))
					b.Set(5); // goes out to the others in a further round, not back to first
			};
			second.UpdateEvent += delegate { seen.Add("second:" + b.Value); };

			// Setting a twice to the same value still produces a single call to first in this
			// round.
			a.Set(1);
			a.Set(1);
			SubjectManager.Update();
			// first sees a changed and b unchanged. second then sees b as 5, set inside first's
			// handler, and first is not called again for that change.
			Assert.Equal(new[] { "first:True,False", "second:5" }, seen);

			seen.Clear();
			// With second unregistered and first disposed, nobody is left to hear b's change.
			second.UnRegister(b);
			first.Dispose();
			b.Set(6);
			SubjectManager.Update();
			Assert.Empty(seen);
		}

		[Fact]
		public void Entries_HandOutCopies_AndSettingAnEqualValueIsNoChange()
		{
			ISubject subject = SubjectManager.CreateSubject("CopyTest");
			ArrayList list = new ArrayList { 1 };
			ITSubjectEntry<ArrayList> entry = subject.CreateEntry("List", list);
			ITSubjectEntry<GlobalChartDimensions> dimensions = subject.CreateEntry("Dimensions", new GlobalChartDimensions { GlobalXMax = 2 });
			IObserver observer = SubjectManager.CreateObserver("CopyTest");
			observer.Register(entry);
			observer.Register(dimensions);
			int updates = 0;
			observer.UpdateEvent += delegate { updates++; };

			list.Add(2);
			// Neither the outside list nor the list returned by Value reaches the stored entry,
			// which still holds one element.
			entry.Value.Add(3);
			Assert.Single(entry.Value);
			Assert.Same(entry.Reference, entry.Reference);
			// Both Set calls pass values equal in content to the stored ones, so they count as no
			// change and no update comes.
			dimensions.Set(new GlobalChartDimensions { GlobalXMax = 2 });
			entry.Set(new ArrayList { 1 });
			SubjectManager.Update();
			Assert.Equal(0, updates);

			entry.Set(new ArrayList { 1, 2 });
			dimensions.Set(new GlobalChartDimensions { GlobalXMax = 3 });
			SubjectManager.Update();
			// Two entries changed in one round still give a single update.
			Assert.Equal(1, updates);
			observer.Dispose();
		}
	}
}
