/// <summary>
/// Eight mission values, numbered implicitly from zero in declaration order.
/// </summary>
public enum Missions
{
    C01M01,
    C01M02,
    C01M03,
    C01M04,
    C01M05,
    C01M06,
    C01M07,
    C01M08,
}
