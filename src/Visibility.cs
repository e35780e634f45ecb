/// <summary>
/// Visibility states, with Unknown as the zero default.
/// </summary>
public enum Visibility
{
    Unknown = 0,
    NotVisible = 1,
    Visible = 2
}
