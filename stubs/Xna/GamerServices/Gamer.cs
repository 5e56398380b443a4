// Stand-in for XNA's gamer types (Gamer, SignedInGamer and its collection, presence, privileges, SignedOutEventArgs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        public string Gamertag { get; protected set; }
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
        public override string ToString() => Gamertag;
    }

    public class SignedInGamer : Gamer
    {
        SignedInGamer(PlayerIndex index) { PlayerIndex = index; Gamertag = "Player" + ((int)index + 1); }

        public PlayerIndex PlayerIndex { get; }
        public GamerPresence Presence { get; } = new GamerPresence();
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal static SignedInGamer SignIn(PlayerIndex index)
        {
            foreach (var g in SignedInGamers) if (g.PlayerIndex == index) return g;
            var gamer = new SignedInGamer(index);
            SignedInGamers.List.Add(gamer);
            return gamer;
        }

        /// <summary>The console line SignOut: signs the gamer on controller 1 out and raises SignedOut, as the Xbox does.</summary>
        internal static void SignOut()
        {
            foreach (var g in SignedInGamers)
                if (g.PlayerIndex == PlayerIndex.One)
                {
                    SignedInGamers.List.Remove(g);
                    SignedOut?.Invoke(null, new SignedOutEventArgs(g));
                    return;
                }
        }

        internal static void ResetForTest() { SignedInGamers.List.Clear(); SignedOut = null; }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        internal readonly List<SignedInGamer> List = new List<SignedInGamer>();
        public int Count => List.Count;
        public IEnumerator<SignedInGamer> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; }
    }

    public enum GamerPresenceMode { None, AtMenu, Level, StartingGame, TutorialMode }

    /// <summary>Rich presence: kept, shown nowhere.</summary>
    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class GamerPrivileges
    {
        /// <summary>True for the local profile; a test may set it false (a profile that may not buy).</summary>
        public bool AllowPurchaseContent { get; set; } = true;
    }

    /// <summary>The Live services host: nothing to run here.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
