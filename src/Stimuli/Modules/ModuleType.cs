/// <summary>
/// The downloadable stimulus modules a battery can depend on. CoordinateResponse_0 to _7 are
/// contiguous: each maps by offset to the CRM talker of that number.
/// </summary>
public enum ModuleType
{
    CoordinateResponse_0,
    CoordinateResponse_1,
    CoordinateResponse_2,
    CoordinateResponse_3,
    CoordinateResponse_4,
    CoordinateResponse_5,
    CoordinateResponse_6,
    CoordinateResponse_7,
    DichoticSentences,
    Digits,
    TENoise
}
