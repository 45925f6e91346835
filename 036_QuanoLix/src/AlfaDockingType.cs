/*
 * Docking positions: None is 0, then the four sides and Fill are 1 to 5.
 */
namespace QuanoLix;

public enum AlfaDockingType
{
    None=0,
    Right = 1,
    Left = 2,
    Top = 3,
    Bottom = 4,
    Fill = 5
}
