/*
 * Keeps the list of summary items for a report (base functions, robustness criteria and one
 * overall-robustness entry) and keeps exactly one of them selected. The two loaders rebuild their
 * part of the list, attach a PropertyChanged handler to each item they add and detach it from each
 * item they remove. Through that handler, setting IsSelected on any item makes it the SelectedItem
 * and clears the flag on every other item. Each loader ends by raising change notifications for
 * Items and for the filtered view. Dispose detaches the handlers and leaves Items null, so no
 * loader or property may be used after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrineLia;
using WFOReport.Enums;
using WFOReport.Helper;
using WFOReport.Model;

namespace WFOReport.Model
{
	public class ManagerSummaryInfo : Notify, IDisposable
	{
		private SummaryInfoItem _selectedItem;

		public List<SummaryInfoItem> Items { get; set; }
		/// <summary>
		/// Computed on each read from Items, so it throws once Dispose has set Items to null.
		/// </summary>
		public IEnumerable<SummaryInfoItem> ItemsNonRobustnessCriterion { get { return Items.Where(i => i.TypeSummaryInfoItem != TypeSummaryInfoItems.RobustnessCriterion); } }
		public SummaryInfoItem SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				OnPropertyChanged(() => SelectedItem);
			}
		}

		public ManagerSummaryInfo()
		{
			Items = new List<SummaryInfoItem>();
		}

		private void OnChangeItems()
		{
			OnPropertyChanged(() => Items);
			OnPropertyChanged(() => ItemsNonRobustnessCriterion);
		}

		public void LoadBaseFunctions(Optimization.TypeBaseFunctions[] functions)
		{
			if (functions == null) return;
			if (Items == null) Items = new List<SummaryInfoItem>();

			// Removes every old base-function item and unhooks it first, so removed items can no
			// longer change the selection.
			while (Items.Any(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.BaseFunction))
			{
				var baseItem = Items.First(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.BaseFunction);
				baseItem.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(itemInfo_PropertyChanged);
				Items.Remove(baseItem);
			}
			bool isFirst = true;
			foreach (var func in functions)
				if (func != Optimization.TypeBaseFunctions.None)
				{
					var item = new SummaryInfoItem(BaseFunctionHelper.GetNameFunction(func, Properties.Resources.None), TypeSummaryInfoItems.BaseFunction, func);
					// The first real function is selected directly, because its handler is
					// attached only on the next line and would not fire for this assignment.
					item.IsSelected = isFirst;
					item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(itemInfo_PropertyChanged);
					Items.Add(item);
					if (isFirst)
					{
						SelectedItem = item;
						isFirst = false;
					}
				}
			OnChangeItems();
		}

		public void LoadRobustness(IEnumerable<ORWizard.Robustness.Model.RobustnessUserCriterion> allUserCriterions)
		{
			if (allUserCriterions == null) return;
			if (Items == null) Items = new List<SummaryInfoItem>();

			// Criteria are matched by Description, so duplicate descriptions in the input produce
			// a single item.
			var newListCriterionName = allUserCriterions.Select<ORWizard.Robustness.Model.RobustnessUserCriterion, string>(uc => uc.Description).ToArray();
			SummaryInfoItem item1;
			foreach (var item in newListCriterionName)
				if (!Items.Any(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.RobustnessCriterion && i.Name == item))
				{
					item1 = new SummaryInfoItem(item, TypeSummaryInfoItems.RobustnessCriterion, null);
					item1.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(itemInfo_PropertyChanged);
					Items.Add(item1);
				}

			bool selectedIsChanged = false;
			// Names of existing criterion items that are no longer supplied, e.g. existing A,B
			// with new list B,C: C is added above and A is removed here.
			var pri = Items.Where(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.RobustnessCriterion).Select(i => i.Name).Where(i => !newListCriterionName.Contains(i)).ToArray();
			if (pri.Length > 0)
			{
				SummaryInfoItem removedItem;
				foreach (var item in pri)
				{
					// Single is safe because the add loop never creates two criterion items with
					// the same name.
					removedItem = Items.Single(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.RobustnessCriterion && i.Name == item);
					if (removedItem == SelectedItem) selectedIsChanged = true;
					removedItem.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(itemInfo_PropertyChanged);
					Items.Remove(removedItem); 
				}
			}

			// The overall-robustness item exists only while at least one criterion item exists; it
			// is added once and removed with the last criterion.
			if (Items.Any(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.RobustnessCriterion))
			{
				if (!Items.Any(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.OverallRobustness))
				{
					item1 = new SummaryInfoItem(Properties.Resources.TotalRobustnessTitle, TypeSummaryInfoItems.OverallRobustness, null);
					item1.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(itemInfo_PropertyChanged);
					Items.Add(item1);
				}
			}
			else if (Items.Any(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.OverallRobustness))
			{
				var overallItem = Items.Single(i => i.TypeSummaryInfoItem == TypeSummaryInfoItems.OverallRobustness);
				if (overallItem == SelectedItem) selectedIsChanged = true;
				overallItem.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(itemInfo_PropertyChanged);
				Items.Remove(overallItem); 
			}

			if (selectedIsChanged) 
			{
				// If the selection was removed, the last item that is not a criterion becomes
				// selected, e.g. the overall item or the last base function.
				SelectedItem = ItemsNonRobustnessCriterion.LastOrDefault();
				if (SelectedItem != null) SelectedItem.IsSelected = true; 
			}
			OnChangeItems();
			if (SelectedItem != null) OnPropertyChanged(() => SelectedItem);

		}

		void itemInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var itemInfo = sender as SummaryInfoItem;
			// Only reacts when IsSelected becomes true, so the false assignments in the loop below
			// do not re-enter the selection logic.
			if (itemInfo != null && e.PropertyName == GetPropertyName(() => itemInfo.IsSelected) && itemInfo.IsSelected)
			{
				SelectedItem = itemInfo;
				foreach (var item in Items)
					if (item != itemInfo) item.IsSelected = false;
			}
		}

		public void Dispose()
		{
			foreach (var item in Items)
				if (item.isPropertyChanged) item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(itemInfo_PropertyChanged);
			SelectedItem = null;
			Items.Clear();
			Items = null;
		}
	}
}
