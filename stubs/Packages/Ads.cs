// Stand-in for the ad network, the ad SDK's data types and the analytics service. There is no
// network here: the ad loader reports at once that loading ended without ads, an ad request and
// an analytics event are printed and nothing is shown.
using System;
using System.Collections.Generic;

public static class GBNHZinit
{
    public static void AddOnLoadListener(Action<bool> listener)
    {
        listener(false);
    }

    public static void RemoveOnLoadListener(Action<bool> listener)
    {
    }
}

public class GBNHZshow
{
    public static readonly GBNHZshow Instance = new GBNHZshow();

    /// <summary>Stand-in only: the placements asked for, in order.</summary>
    public readonly List<string> Requested = new List<string>();

    public void Show(string placement)
    {
        Requested.Add(placement);
        Console.WriteLine("Ad: " + placement);
    }
}

public class LANRIDORFlurry
{
    public static readonly LANRIDORFlurry Instance = new LANRIDORFlurry();

    /// <summary>Stand-in only: the events sent, in order.</summary>
    public readonly List<string> Events = new List<string>();

    public void pSetEventStr(string name)
    {
        Events.Add(name);
        Console.WriteLine("Event: " + name);
    }
}

namespace Adman
{
    public class AdmanData
    {
    }

    public class AdmanId
    {
    }

    public class UserId
    {
    }
}
