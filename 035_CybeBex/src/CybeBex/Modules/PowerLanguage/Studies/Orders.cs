/*
 * Mode switches whose zero values are FillAndKillExitOrder and PerContract.
 */
namespace PowerLanguage {
	public enum ExitFromOneEntryOnce {
		FillAndKillExitOrder = 0,
		StandardCalculation = 1,
	}

	public enum ESpecOrdersMode {
		PerContract = 0,
		PerPosition = 1,
	}
}
