// Stand-in for the ScriptHookDotNet host and the game: loads a script dll and plays GTA IV from typed commands, on a virtual clock.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GTA;

namespace ScriptHookDotNet
{
    public static class Host
    {
        public static int Time;
        public static bool Interior;
        public static Player Player;
        internal static List<Script> Scripts = new List<Script>();
        static SemaphoreSlim back = new SemaphoreSlim(0);

        static void Main(string[] args)
        {
            Load(args[0]);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (w.Length == 0) { continue; }
                    else if (w[0] == "wait") { Run(int.Parse(w[1])); }
                    else if (w[0] == "key") { Press((Keys)Enum.Parse(typeof(Keys), w[1], true)); }
                    else if (w[0] == "set") { Set(w[1], w[2]); }
                    else { throw new ArgumentException("unknown command " + w[0]); }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }

        public static void Load(string dll)
        {
            Time = 0;
            Interior = false;
            Player = new Player();
            World.Weather = Weather.ExtraSunny;
            World.Objects.Clear();
            Scripts.Clear();
            foreach (Type type in Assembly.LoadFrom(dll).GetTypes())
            {
                if (type.IsSubclassOf(typeof(Script))) { Start(type); }
            }
        }

        // スクリプトごとのスレッド、同時に動くのは一つだけ
        static void Start(Type type)
        {
            new Thread(() =>
            {
                Action next = () => Activator.CreateInstance(type);
                while (true)
                {
                    try
                    {
                        next();
                    }
                    catch (Exception e) when (!(e is ThreadAbortException))
                    {
                        Script.Current.Dead = true;
                        Log(type.Name + " stopped: " + e.GetBaseException().Message);
                    }
                    Script.Current.Wake = -1;
                    Yield(Script.Current);
                    next = Script.Current.Queue.Dequeue();
                }
            }) { IsBackground = true }.Start();
            back.Wait();
        }

        internal static void Yield(Script script)
        {
            back.Release();
            script.Go.Wait();
        }

        public static void Run(int ms)
        {
            int end = Time + ms;
            while (true)
            {
                Script s = null;
                foreach (Script x in Scripts)
                {
                    if (!x.Dead && (s == null || x.Due < s.Due)) { s = x; }
                }
                if (s == null || s.Due > end)
                {
                    Time = end;
                    return;
                }
                Time = Math.Max(Time, s.Due);
                if (s.Wake < 0 && s.Queue.Count == 0)
                {
                    s.NextTick = Time + s.Interval;
                    s.Queue.Enqueue(s.RaiseTick);
                }
                s.Go.Release();
                back.Wait();
            }
        }

        public static void Press(Keys key)
        {
            foreach (Script s in Scripts)
            {
                s.Queue.Enqueue(() => s.RaiseKeyDown(key));
            }
            Run(0);
        }

        public static void Set(string name, string value)
        {
            Ped p = Player.Character;
            if (name == "weather") { World.Weather = (Weather)Enum.Parse(typeof(Weather), value, true); }
            else if (name == "weapon") { p.Weapons.CurrentType = (Weapon)Enum.Parse(typeof(Weapon), value, true); }
            else if (name == "vehicle") { p.CurrentVehicle = bool.Parse(value) ? new Vehicle() : null; }
            else if (name == "interior") { Interior = bool.Parse(value); }
            else if (name == "control") { Player.CanControlCharacter = bool.Parse(value); }
            else if (name == "gettingin") { p.isGettingIntoAVehicle = bool.Parse(value); }
            else if (name == "water") { p.isInWater = bool.Parse(value); }
            else if (name == "dead") { p.isDead = bool.Parse(value); }
            else if (name == "air") { p.isInAir = bool.Parse(value); }
            else if (name == "shooting") { p.isShooting = bool.Parse(value); }
            else if (name == "combat") { p.isInCombat = bool.Parse(value); }
            else { throw new ArgumentException("unknown setting " + name); }
        }

        internal static void Log(string text)
        {
            Console.WriteLine("{0,7} {1}", Time, text);
        }
    }
}
