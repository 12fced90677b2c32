/*
 * Wraps one function-filter entry as a bindable item that a selection list can show and check. The
 * constructor copies the entry's type, title and description into properties and keeps the entry
 * itself for FuncFilter. Each setter stores its value and raises PropertyChanged with a cached,
 * static event-args instance, even when the value is unchanged. IsChecked is the only state that
 * starts independent of the entry.
 */
using System;
using System.ComponentModel;

using ZennoLix.Sign.Model.FunctionFilter;
using System.Windows.Input;

namespace ZenreVik.UI.Utility
{
	public class Model_Player : INotifyPropertyChanged
	{
		public Model_Player(FuncFilterEntity filter, ICommand command)
		{
			// A null filter, or a filter whose Description is null, throws NullReferenceException
			// here, before any property is set.
			this._funcFilter = filter;
			ModelFuncType = filter.FuncType;
			ModelTitle = filter.Title;
			// The verbatim pattern matches the four literal characters backslash, r, backslash, n,
			// so a description stored as "Line1\r\nLine2" in escaped text becomes two real lines.
			ModelFunctionInfo = filter.Description.Replace(@"\r\n", "\r\n");
			ModelResponseCommand = command;
		}

		private FuncFilterEntity _funcFilter;
		public FuncFilterEntity FuncFilter
		{
			get { return _funcFilter; }
		}
		private string _modelFuncInfo = String.Empty;
		private string _modelTitle = String.Empty;
		private string _modelFuncType = String.Empty;

		private ICommand _modelResponseCommand = null;

		private bool _isChecked = false;



		#region PropertyBinding

		/// <summary>
		/// One args instance per property name is shared by every Model_Player, so raising a change
		/// allocates nothing.
		/// </summary>
		private static readonly PropertyChangedEventArgs _modelFuncInfoEventArgs = new PropertyChangedEventArgs("ModelFunctionInfo");

		public string ModelFunctionInfo
		{
			get
			{
				return this._modelFuncInfo;
			}
			set
			{
				this._modelFuncInfo = value;
				OnPropertyChanged(_modelFuncInfoEventArgs);
			}

		}

		private static readonly PropertyChangedEventArgs _modelTitleEventArgs = new PropertyChangedEventArgs("ModelTitle");

		public string ModelTitle
		{
			get
			{
				return this._modelTitle;
			}
			set
			{
				this._modelTitle = value;
				OnPropertyChanged(_modelTitleEventArgs);
			}
		}

		private static readonly PropertyChangedEventArgs _modelFuncTypeEventArgs = new PropertyChangedEventArgs("ModelFuncType");

		public string ModelFuncType
		{
			get
			{
				return this._modelFuncType;
			}
			set
			{
				this._modelFuncType = value;
				OnPropertyChanged(_modelFuncTypeEventArgs);
			}
		}

		private static readonly PropertyChangedEventArgs _modelResponseCommandEventArgs = new PropertyChangedEventArgs("ModelResponseCommand");

		public ICommand ModelResponseCommand
		{
			get
			{
				return this._modelResponseCommand;
			}
			set
			{
				this._modelResponseCommand = value;
				OnPropertyChanged(_modelResponseCommandEventArgs);
			}
		}

		private static readonly PropertyChangedEventArgs _isCheckedEventArgs = new PropertyChangedEventArgs("IsChecked");

		public bool IsChecked
		{
			get
			{
				return this._isChecked;
			}
			set
			{
				// There is no equality check, so assigning the same value still notifies
				// listeners.
				this._isChecked = value;
				OnPropertyChanged(_isCheckedEventArgs);
			}
		}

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
