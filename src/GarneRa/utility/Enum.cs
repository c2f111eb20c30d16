/*
 * A shared static counter: Init sets a start value and each Inc returns the next one, so Init(0)
 * is followed by 1, 2, 3.
 */
namespace GarneRa.utility
{
public class Enum
{
    static int m_currentIncrement = 0;

    public static int Init(int _v)
    {
        m_currentIncrement = _v;
        return m_currentIncrement;
    }

    public static int Inc()
    {
        return ++m_currentIncrement;
    }
}
}
