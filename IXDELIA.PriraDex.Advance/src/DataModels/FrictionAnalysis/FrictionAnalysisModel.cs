/*
 * Holds the friction analysis settings shown in a property grid: a circle count chosen from an
 * items source, a compensation gain and a damping proportion. Each setter stores the value as
 * given, with no range check, and then raises PropertyChanged through one shared helper so bound
 * views refresh. The servo name, motor name and motor are hidden from the grid. OnLocalized passes
 * this type to the toolkit to localize its properties.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using IXDELIA.PriraDex.Advance.DataServices;
using System.ComponentModel.DataAnnotations;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.PropertyGridEditors;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Models.Device;
using RangeAttribute = IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.PropertyGridEditors.RangeAttribute;

namespace IXDELIA.PriraDex.Advance.DataModels.FrictionAnalysis
{
	/// <summary>
	/// These two category names match the Prompt values on the visible properties, so Settings is
	/// listed before the parameters.
	/// </summary>
	[CategoryOrder("Settings", 0)]
	[CategoryOrder("FrictionAnalysisParameters", 1)]
	public class FrictionAnalysisModel : INotifyPropertyChanged
	{

		#region proerties-field

		private int _selectedCircleCount;
		private int _frictionCompensationGain;
		private int _frictionDampingProportion;
		#endregion

		#region propertied-bind
		[Display(Prompt = "Settings", ShortName = "CircleSettings")]
		[ItemsSource(typeof(CircleSettingsItemsSource))]
		[Browsable(true)]
		[PropertyOrder(0)]
		public int SelectedCircleCount
		{
			get
			{
				return _selectedCircleCount;
			}
			set
			{
				_selectedCircleCount = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// PropertyOrder 0 repeats SelectedCircleCount's order, but that property sits in another
		/// category.
		/// </summary>
		[Display(Prompt = "FrictionAnalysisParameters", ShortName = "FrictionCompensationGain")]
		[Browsable(true)]
		[PropertyOrder(0)]
		[Range(0, 3000)]
		[Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
		public int FrictionCompensationGain
		{
			get
			{
				return _frictionCompensationGain;
			}
			set
			{
				_frictionCompensationGain = value;
				OnPropertyChanged();
			}
		}

		[Display(Prompt = "FrictionAnalysisParameters", ShortName = "FrictionDampingProportion")]
		[Browsable(true)]
		[PropertyOrder(1)]
		[Range(0, 1000)]
		[Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
		public int FrictionDampingProportion
		{
			get
			{
				return _frictionDampingProportion;
			}
			set
			{
				_frictionDampingProportion = value;
				OnPropertyChanged();
			}
		}

		[Browsable(false)]
		public string ServoName { get; set; }

		[Browsable(false)]
		public string MotorName { get; set; }

		[Browsable(false)]
		public IMotor Motor { get; set; }

		#endregion

		#region DataEvent
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName supplies the calling property's name, e.g. "FrictionCompensationGain";
		/// with no subscribers the null-conditional call does nothing.
		/// </summary>
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Method
		internal void OnLocalized()
		{
			// GetType() gives the runtime type, so a derived class's type is the one passed.
			MethodsToolkit.LocalizeProperty(GetType());

		}
		#endregion
	}
}
