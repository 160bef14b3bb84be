using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Xml.Serialization;
using ProductPathInfo;
using BrineLia;

namespace OBRITIA.Settings
{
	/// <summary>
	/// Base class of settings
	/// </summary>
	public class SettingsBase : Notify, ISettings
	{
		#region [Public] Fields

		/// <summary>
		/// Percent array for weight calculation
		/// </summary>
		public static Dictionary<string, double> PercentCompression = new Dictionary<string, double>
		                                                              {
		                                                              	{ "mcd", 30 }
		                                                              	, { "wsp", 17 }
		                                                              	, { "pws", 5 }
		                                                              	, { "ors", 5 }
		                                                              	, { "pln", 95 }
		                                                              	, { "pla", 13 }
		                                                              	, { "sef", 36 }
		                                                              	, { "tml", 12 }
		                                                              	, { "xml", 12 }
		                                                              	, { "csv", 11 }
		                                                              	, { "gdb", 70 }
		                                                              	, { "config", 40 }
		                                                              	, { "txt", 11 }
		                                                              };

		#endregion [Public] Fields

		#region [Public] Props

		/// <summary>
		/// Setting type
		/// </summary>
		public TypeSettings TypeSettings
		{
			get;set;
		}

		private string _name;

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnPropertyChanged(() => Name);
			}
		}

		private int _order;

		/// <summary>
		/// Order
		/// </summary>
		public int Order
		{
			get { return _order; }
			set
			{
				_order = value;
				OnPropertyChanged(() => Order);
			}
		}

		protected double _weight = -1;

		/// <summary>
		/// Weight
		/// </summary>
		public double Weight
		{
			get { return _weight; }
			set
			{
				_weight = value;
				OnPropertyChanged(() => Weight);
			}
		}

		protected double _weightCompress = -1;

		/// <summary>
		/// Weight of  backup
		/// </summary>
		public double WeightCompress
		{
			get { return _weightCompress; }
			set
			{
				_weightCompress = value;
				OnPropertyChanged(() => WeightCompress);
			}
		}

		/// <summary>
		/// Using to restore
		/// </summary>
		public SettingsInfoCollect ArhiveSettings { get;set; }

		/// <summary>
		/// Weight calculation thread
		/// </summary>
		[XmlIgnore]
		private Thread JobGetWeight { get;set; }

		/// <summary>
		/// Flag calc weight
		/// </summary>
		[XmlIgnore]
		public bool IsWeightCalculate { get;set; }

		#endregion [Public] Props

		#region [Ctor]

		/// <summary>
		/// .Ctor
		/// </summary>
		/// <param name="typeSettings"></param>
		/// <param name="name"></param>
		/// <param name="isCalcWeight"></param>
		public SettingsBase(TypeSettings typeSettings, string name, bool isCalcWeight)
		{
			Name = name;
			TypeSettings = typeSettings;
			if (isCalcWeight)
				ThreadGetWeight();
			else
			{
				Weight = 0;
				WeightCompress = 0;
			}
		}

		/// <summary>
		/// .Ctor
		/// </summary>
		/// <param name="typeSettings"></param>
		/// <param name="name"></param>
		public SettingsBase(TypeSettings typeSettings, string name, SettingsInfoCollect arhiveSettings)
		{
			Name = name;
			TypeSettings = typeSettings;
			ArhiveSettings = arhiveSettings;
			if (ArhiveSettings!=null)
			{
				Weight = ArhiveSettings.Weight;
				WeightCompress = ArhiveSettings.Weight;
			}
		}

		#endregion [Ctor]

		#region [Protected] Methods

		/// <summary>
		/// Thread for calc weight and backup weight
		/// </summary>
		protected void ThreadGetWeight()
		{
			IsWeightCalculate = true;
			JobGetWeight = new Thread(() =>
			                          	{
			                          		double w, wc;
			                          		GetWeight(out w, out wc, null, PercentCompression);
			                          		Weight = w;
			                          		WeightCompress = wc;
			                          	});
			JobGetWeight.Start();
		}

		#endregion [Protected] Methods

		#region [Public] Methods

		/// <summary>
		/// Calc weight and backup weight
		/// </summary>
		/// 
		/// <param name="weight">return weight</param>
		/// <param name="weightCompress">return weight compression</param>
		/// <param name="info">settings</param>
		/// <param name="percentCompression"></param>
		public virtual void GetWeight(out double weight, out double weightCompress, SettingsInfoCollect info = null,
		                              Dictionary<string, double> percentCompression = null)
		{
			weight = 0;
			weightCompress = 0;
			try
			{
				if (TypeSettings!=TypeSettings.WheelNavigation)
				{
					Trace.TraceInformation("Start calc weight for {0}", Name);
					if (info == null)
						info = Collect(null, null);

					if (info != null)
					{
						List<SettingsInfoCollect> lSets = info.GetAllList();
						HelperFiles.WeightInfo(lSets.Where(i => i.TypeData == TypeData.File).Select(i => i.Value.ToString()).ToArray(), out weight,
						                       out weightCompress, TypeWeight.MByte, percentCompression);
						weight = weight + info.GetWeight();
						weightCompress = weightCompress + info.GetWeight();
					}
					Trace.TraceInformation("Weight for {0} = {1}", Name, weight);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Calc weight for {0} fail: {1}", Name, ex.Message);
			}
		}

		/// <summary>
		/// Stop thread of weight calc
		/// </summary>
		public void StopThreadGetWeight()
		{
			if (JobGetWeight != null)
			{
				if (JobGetWeight.ThreadState == System.Threading.ThreadState.Running
					|| JobGetWeight.ThreadState == System.Threading.ThreadState.Suspended
					|| JobGetWeight.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
				{
					JobGetWeight.Abort();
				}
			}
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public virtual void Dispose()
		{
			StopThreadGetWeight();
		}

		/// <summary>
		/// Collect information by setting type
		/// </summary>
		/// <param name="userSettings"></param>
		/// <param name="ProgressProcess"></param>
		/// <returns></returns>
		public virtual SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings,
		                                           IProgressProcess ProgressProcess)
		{
			return null;
		}

		/// <summary>
		/// Restoring settings
		/// </summary>
		/// <param name="psiFrom"></param>
		/// <param name="psiTo"></param>
		/// <param name="userSettings"></param>
		/// <param name="arhiveName"></param>
		/// <param name="progressProcess"></param>
		public virtual void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings,
									string arhiveName, IProgressProcess progressProcess)
		{

		}

		/// <summary>
		/// Can be restored
		/// </summary>
		/// <param name="psiFrom"></param>
		/// <param name="psiTo"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public virtual bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
		{
			error = string.Empty;
			return false;
		}

		/// <summary>
		/// Is an error on the file critical
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public virtual bool GetIsFileCriticalError(string fileName)
		{
			return false;
		}

		#endregion [Public] Methods
	}
}
