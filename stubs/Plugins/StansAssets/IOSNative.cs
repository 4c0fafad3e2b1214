// Stand-in for Stan's Assets' IOS Native (iCloudManager, iCloudData, ISN_Result, and the
// namespaces SA.IOSNative.Core / SA.IOSNative.NotificationServices that the game imports without
// using), written from the game's calls. The cloud is a key-value store in memory that answers
// requestDataForKey with what was set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SA.IOSNative.Core
{
}

namespace SA.IOSNative.NotificationServices
{
}

public class ISN_Result
{
    public ISN_Result(bool isSucceeded)
    {
        IsSucceeded = isSucceeded;
    }

    public bool IsSucceeded { get; private set; }
}

/// <summary>A key's value; empty when the cloud holds nothing for the key.</summary>
public class iCloudData
{
    private readonly byte[] _value;

    public iCloudData(string key, byte[] value)
    {
        this.key = key;
        _value = value;
    }

    public string key { get; private set; }

    public string stringValue
    {
        get { return IsEmpty ? null : Encoding.UTF8.GetString(_value); }
    }

    public bool IsEmpty
    {
        get { return _value == null || _value.Length == 0; }
    }
}

/// <summary>Init succeeds at once; every request is answered at once through OnCloudDataReceivedAction.</summary>
public class iCloudManager : ISN_Singleton<iCloudManager>
{
    private readonly Dictionary<string, byte[]> _store = new Dictionary<string, byte[]>();

    public static event Action<ISN_Result> OnCloundInitAction = delegate { };
    public static event Action<iCloudData> OnCloudDataReceivedAction = delegate { };

    public void init()
    {
        OnCloundInitAction(new ISN_Result(true));
    }

    public void setString(string key, string val)
    {
        _store[key] = Encoding.UTF8.GetBytes(val);
    }

    public void setFloat(string key, float val)
    {
        setString(key, val.ToString(CultureInfo.InvariantCulture));
    }

    public void setData(string key, byte[] val)
    {
        _store[key] = val;
    }

    public void requestDataForKey(string key)
    {
        byte[] value;
        _store.TryGetValue(key, out value);
        OnCloudDataReceivedAction(new iCloudData(key, value));
    }
}
