/// <summary>
/// Two app variants, numbered 0 and 1 in declaration order.
/// </summary>
public enum AppType
{
    GooglePlay_iOsFree,
    Amazon_iOsFull
}
