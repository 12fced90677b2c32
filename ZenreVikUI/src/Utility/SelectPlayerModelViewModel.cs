/*
 * Builds the list of selectable function filters for a player-selection view and keeps at most one
 * of them checked. The constructor wraps each filter in a Model_Player, sorts it into the XMP or
 * XDS collection by a marker in its FuncType, and indexes every item by FuncType in PlayerModels.
 * All items share PlayerModelsResponseCommand, which is called with a FuncType after a check
 * changes. It unchecks every other checked item and re-announces IsModelSelect. SelectPlayerModels
 * and IsModelSelect are recomputed from PlayerModels on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

using ZennoLix.Sign.Model.FunctionFilter;
using ZenreVik.Utility;


namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// ViewModel for SelectPlayerModels window.
    /// 
    /// The representation of the model within the view, and create necessary command for running.
    /// </summary>
    public class SelectPlayerModelViewModel : INotifyPropertyChanged
    {
        #region fields

		public ObservableCollection<Model_Player> XMP_Items
		{
			get;
			set;
		}
		public ObservableCollection<Model_Player> XDS_Items
		{
			get;
			set;
		}
		public Dictionary<string, Model_Player> PlayerModels
		{
			get;
			set;
		}

		public RelayCommand PlayerModelsResponseCommand
		{
			get;
			set;
		}

		public RelayCommand ShowModelDetailInfoCommand
		{
			get;
			set;
		}

		public Model_Player[] SelectPlayerModels
		{
			get
			{
				// Evaluated fresh on every read, so it always reflects the current IsChecked
				// flags.
				return (from x in PlayerModels
						where x.Value.IsChecked == true
						select x.Value).ToArray();
			}
		}

        #endregion

        #region property

        public bool IsModelSelect
        {
            get 
            {
                // Listeners learn of changes only through the notification raised in
                // execute_PlayerModelsResponseCommand.
                return this.SelectPlayerModels.Count() > 0;  
            }
        }


		private bool _showDetailInfo = false;

		public bool IsShowDetailInfo
		{
			get
			{
				return this._showDetailInfo;
			}
			set
			{
				// Notifies only on a real change; ShowModelDetailInfoCommand toggles this flag.
				if (this._showDetailInfo != value)
				{
					this._showDetailInfo = value;
					OnPropertyChanged(_isShowDetailInfoEventArgs);
				}
			}
		}



		private static readonly PropertyChangedEventArgs _isModelSelectEventArgs = new PropertyChangedEventArgs("IsModelSelect");

		private static readonly PropertyChangedEventArgs _isShowDetailInfoEventArgs = new PropertyChangedEventArgs("IsShowDetailInfo");
		#endregion

		#region method

		public SelectPlayerModelViewModel()
		{
			XMP_Items = new ObservableCollection<Model_Player>();
			XDS_Items = new ObservableCollection<Model_Player>();
			PlayerModels = new Dictionary<string, Model_Player>();

			PlayerModelsResponseCommand = new RelayCommand((p) => execute_PlayerModelsResponseCommand(p), null);

			ShowModelDetailInfoCommand = new RelayCommand((p) => this.IsShowDetailInfo = !this.IsShowDetailInfo, null);
			foreach (var item in FunFilterManager.FuncFilters)
			{
				Model_Player m = new Model_Player(item, PlayerModelsResponseCommand);
				// The marker must come after at least one character, for example "A_XMP_1" gives
				// 1. An item matching neither marker goes into neither list but is still indexed
				// below.
				if (item.FuncType.IndexOf("_XMP_") > 0)
				{
					this.XMP_Items.Add(m);
				}
				else if (item.FuncType.IndexOf("_XDS_") > 0)
				{
					this.XDS_Items.Add(m);
				}
				// Dictionary.Add throws ArgumentException if two filters share a FuncType.
				this.PlayerModels.Add(item.FuncType, m);
			}
		}


		/// <summary>
		/// Use for handling PlayerModelsResponseCommand.
		/// </summary>
		/// <param name="p"></param>
		private void execute_PlayerModelsResponseCommand(object p)
		{
			// A null parameter throws NullReferenceException here. The parameter is expected to be
			// the FuncType of the item whose check changed.
			string key = p.ToString();
			if (string.IsNullOrEmpty(key))
				return;

			// Only a newly checked, known item clears the others, which keeps the selection to a
			// single item. Unchecking an item, or an unknown key, just falls through to the
			// notification.
			if (PlayerModels.ContainsKey(key) && PlayerModels[key].IsChecked)
			{
				// This loops over an array snapshot, so clearing IsChecked inside the loop does
				// not disturb the enumeration.
				foreach (var others in SelectPlayerModels)
				{
					if (others.ModelFuncType != key)
					{
						others.IsChecked = false;
					}
				}
			}
			OnPropertyChanged(_isModelSelectEventArgs);
		}



		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, eventArgs);
			}
		}

		#endregion
	}
}
