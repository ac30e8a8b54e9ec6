// Stand-in for the ESBasic library's callback delegates.
namespace ESBasic
{
    public delegate void CbGeneric();

    public delegate void CbGeneric<T>(T obj);

    public delegate void CbGeneric<T1, T2>(T1 obj1, T2 obj2);

    public delegate void CbGeneric<T1, T2, T3>(T1 obj1, T2 obj2, T3 obj3);

    public delegate void CbSimpleInt(int val);

    public delegate void CbSimpleStr(string str);
}
