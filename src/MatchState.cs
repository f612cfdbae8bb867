/// <summary>
/// HasSymbolAndMatch (3) is the bitwise combination of HasSymbol (1) and HasMatch (2).
/// </summary>
enum MatchState
{
	HasSymbol = 1,
	HasMatch = 2,
	HasSymbolAndMatch = 3
}
