/*
 * A guide dialog that is its own binding source: the constructor wires the OK and detail commands,
 * and OK can switch off the ShowPDFGuid setting so the guide is not shown again. Property setters
 * raise PropertyChanged only when the value actually changes, so bound controls get no redundant
 * notifications.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.PDF
{
	/// <summary>
	/// PDFGuidWindow.xaml 的交互逻辑
	/// </summary>
	public partial class PDFGuidWindow : Window, System.ComponentModel.INotifyPropertyChanged
	{
		public bool IsRemember
		{
			get
			{
				return this._isRemember;
			}
			set
			{
				if (this._isRemember != value)
				{
					this._isRemember = value;
					this.OnPropertyChanged("IsRemember");
				}
			}
		}

		public bool IsPrintGuid
		{
			get
			{
				return this._isPrintGuid;
			}
			set
			{
				if (this._isPrintGuid != value)
				{
					this._isPrintGuid = value;
					this.OnPropertyChanged("IsPrintGuid");
				}
			}
		}

		public ICommand OKCommand
		{
			get
			{
				return this._okCommand;
			}
			set
			{
				if (!object.Equals(this._okCommand, value))
				{
					this._okCommand = value;
					this.OnPropertyChanged("OKCommand");
				}
			}
		}

		public ICommand DetailCommand
		{
			get
			{
				return this._detailCommand;
			}
			set
			{
				if (!object.Equals(this._detailCommand, value))
				{
					this._detailCommand = value;
					this.OnPropertyChanged("DetailCommand");
				}
			}
		}

		public PDFGuidWindow()
		{
			this.InitializeComponent();
			this.OKCommand = new DelegateCommand(new Action(this.OnOKCommand));
			this.DetailCommand = new DelegateCommand(new Action(this.OnDetailCommand));
			// Set after the commands exist, so the XAML bindings resolve against this window's own
			// properties.
			base.DataContext = this;
		}

		public void OnOKCommand()
		{
			try
			{
				var obj = Properties.Settings.Default;
				// Saves only when the setting is still on and the user ticked remember. A failed
				// save is logged, and the window still closes.
				if (obj.ShowPDFGuid && IsRemember)
				{
					obj.ShowPDFGuid = false;
					obj.Save();
				}
			}
			catch (Exception ex)
			{
				Logger.Log.Error(ex);
			}
			this.Close();
		}

		public void OnDetailCommand()
		{
			// Opens a fixed web page through Utils.OpenBrowser.
			Utils.OpenBrowser("http://shop.example/index.php?app=goods&id=105");
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the handler first means a subscriber removed between the null check and the
			// call cannot cause a null dereference.
			var propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		private bool _isRemember;

		private bool _isPrintGuid;

		private ICommand _okCommand;

		private ICommand _detailCommand;
	}
}
