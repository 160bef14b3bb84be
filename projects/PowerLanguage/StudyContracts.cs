// Study-side contracts the first commit's files use and nobody declares: drawing containers, per-bar variables,
// inputs, functions, orders, trades, TPO data and portfolio. The study engine (the core) implements the host sides.
using System;
using System.Collections.Generic;

namespace PowerLanguage
{
	public interface ITextContainer
	{
		ITextObject Create(ChartPoint point, string text, int dataStream);
		ITextObject Create(ChartPoint point, string text, bool onSameSubchart);
		ITextObject Create(ChartPoint point, string text);

		ITextObject Active { get; }

		IEnumerable<ITextObject> GetTextObjects(EDrawingSource drawingSource);
	}

	public interface ITextObject : IDrawObject, IEquatable<ITextObject>
	{
		System.Drawing.Color Color { get; set; }
		System.Drawing.Color BGColor { get; set; }
		ChartPoint Location { get; set; }
		ETextStyleH HStyle { get; set; }
		ETextStyleV VStyle { get; set; }
		bool Border { get; set; }
		int Size { get; set; }
		bool HaveFont(System.Drawing.FontStyle style);
		void SetFont(System.Drawing.FontStyle style, bool val);
		string FontName { get; set; }
		string Text { get; set; }
	}

	public interface ITrendLineContainer
	{
		ITrendLineObject Create(ChartPoint start, ChartPoint end, int dataStream);
		ITrendLineObject Create(ChartPoint start, ChartPoint end, bool onSameSubchart);
		ITrendLineObject Create(ChartPoint start, ChartPoint end);

		ITrendLineObject Active { get; }

		IEnumerable<ITrendLineObject> GetTrendLineObjects(EDrawingSource drawingSource);
	}

	public interface ITrendLineObject : IDrawObject, IEquatable<ITrendLineObject>
	{
		ChartPoint Begin { get; set; }
		ChartPoint End { get; set; }
		System.Drawing.Color Color { get; set; }
		ETLStyle Style { get; set; }
		EAlertType Alert { get; set; }
		int Size { get; set; }
		bool ExtLeft { get; set; }
		bool ExtRight { get; set; }
		double PriceValue(DateTime dateTime);
	}

	/// <summary>A per-bar variable or array the study engine keeps across bars (registered by IStudyControl.AddVariable).</summary>
	public interface IVariablesControl
	{
		/// <summary>Calculation starts: set the initial values.</summary>
		void Initialize();

		/// <summary>The bar closed: keep its values.</summary>
		void CloseBar();

		/// <summary>Intrabar recalculation: go back to the values kept at the last close.</summary>
		void Recovery();
	}

	public interface IVar<T>
	{
		T Value { get; set; }
		T DefaultValue { set; }
	}

	/// <summary>One [Input] property of a study, as the properties dialog edits it.</summary>
	public interface InputProxy
	{
		string Name { get; }
		string Value { get; set; }
		Type Type { get; }
		void Verify(string val);
		void Apply();
		string[] ValuesList { get; }
		bool SupportCustomEdit { get; }
		string CustomEdit(IntPtr hwnd);
	}

	/// <summary>A function object registered with the study engine (IStudyControl.AddFunction).</summary>
	public interface IFunctionAbstract
	{
	}

	/// <summary>Parameters of an order a strategy creates (IOrderCreator).</summary>
	public struct SOrderParameters
	{
		public SOrderParameters(EOrderAction action) : this(null, action)
		{
		}

		public SOrderParameters(string name, EOrderAction action)
		{
			Name = name;
			Action = action;
		}

		public string Name;
		public EOrderAction Action;
	}

	/// <summary>Description of a strategy order (IOrderObject.Info).</summary>
	public sealed class Order
	{
		public Order(string name, EOrderAction action)
		{
			Name = name;
			Action = action;
		}

		public string Name { get; private set; }
		public EOrderAction Action { get; private set; }
	}

	/// <summary>A trade of a market position (IMarketPosition.OpenTrades/ClosedTrades).</summary>
	public interface ITrade
	{
	}

	public interface ITPOSettings
	{
		bool IsTPOResolution { get; }
		TPOBase Base { get; }
		EResolution PeriodType { get; }
		int PeriodSize { get; }
		int PriceIncrement { get; }
		double TPOTickSize { get; }
	}

	public interface ITPODynamicSettings
	{
	}

	public interface ITPOData
	{
	}

	public interface ITPODataRand : ITPOData
	{
		int Current { get; }
		int Count { get; }
	}

	public interface IPortfolioData
	{
		object this[string key] { get; set; }
		bool ContainsKey(string key);
	}

	public interface IPortfolioStrategy : IDisposable
	{
		IPortfolioData PortfolioData { get; }
		IStrategy[] Signals { get; }
		bool Paused { get; set; }
		double RiskCapital { get; }
		void ForceClosePosition();
		void PartialClosePosition(bool isNextBar, int contracts);
		string Status { set; }
		int EntryContracts { get; set; }
		bool AllowEntries { get; set; }
		bool AllowEntriesLong { get; set; }
		bool AllowEntriesShort { get; set; }
		bool AllowExits { get; set; }
		bool AllowExitsLong { get; set; }
		bool AllowExitsShort { get; set; }
		int MyIndex { get; }
	}

	public interface IPortfolio
	{
		IROList<IPortfolioStrategy> PortfolioStrategies { get; }
		IPortfolioData CommonPortfolioData { get; }
		IPortfolioData MyPortfolioData { get; }
		ATCenterProxy.interop.MTPA_MCSymbolCurrency PortfolioCurrency { get; }
	}
}
