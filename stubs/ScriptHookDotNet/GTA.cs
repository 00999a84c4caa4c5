// Stand-in for GTA IV and ScriptHookDotNet: only the members that umbrella.cs calls, played by Host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ScriptHookDotNet;

namespace GTA
{
    public enum Weather { ExtraSunny, Sunny, SunnyAndWindy, Cloudy, Raining, Drizzle, Foggy, ThunderStorm }
    public enum Weapon { Unarmed, Pistol }
    public enum Bone { LeftHand }

    [Flags]
    public enum AnimationFlags { Unknown06 = 1 << 6, Unknown09 = 1 << 9, Unknown11 = 1 << 11, Unknown12 = 1 << 12 }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }
    }

    public struct Model
    {
        public string Name;

        public static implicit operator Model(string name)
        {
            return new Model { Name = name };
        }
    }

    public class AnimationSet
    {
        public string Name;

        public AnimationSet(string name)
        {
            Name = name;
        }
    }

    public class KeyEventArgs : EventArgs
    {
        public Keys Key;

        public KeyEventArgs(Keys key)
        {
            Key = key;
        }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class Script
    {
        [ThreadStatic] internal static Script Current;
        internal SemaphoreSlim Go = new SemaphoreSlim(0);
        internal Queue<Action> Queue = new Queue<Action>();
        internal int Wake, NextTick;
        internal bool Dead;

        public int Interval { get; set; }
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public SettingsFile Settings { get; private set; }
        public Player Player { get { return Host.Player; } }

        public Script()
        {
            Current = this;
            Host.Scripts.Add(this);
            string dll = GetType().Assembly.Location;
            Settings = new SettingsFile(Path.ChangeExtension(Path.ChangeExtension(dll, null), ".ini"));
        }

        // 待機中ならその時刻、キーが待っていれば今、でなければ次の Tick
        internal int Due { get { return Wake >= 0 ? Wake : Queue.Count > 0 ? 0 : NextTick; } }

        public bool Exists(Object o) { return World.Objects.Contains(o); }
        public bool Exists(Vehicle v) { return v != null; }

        public void Wait(int ms)
        {
            // Wait here blocks this script's thread until Host.Run reaches the wake time on Host's
            // virtual clock, so time passes only as typed commands advance it, not as real game
            // time.
            Wake = Host.Time + ms;
            Host.Yield(this);
        }

        internal void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }
        internal void RaiseKeyDown(Keys key) { KeyDown?.Invoke(this, new KeyEventArgs(key)); }
    }

    public class SettingsFile
    {
        string path;

        public SettingsFile(string path)
        {
            this.path = path;
        }

        string Get(string name, string category)
        {
            string section = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string[] kv = line.Trim().Split(new[] { '=' }, 2);
                if (kv[0].StartsWith("[")) { section = kv[0].Trim('[', ']'); }
                else if (kv.Length == 2 && string.Equals(section, category, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(kv[0].Trim(), name, StringComparison.OrdinalIgnoreCase)) { return kv[1].Trim(); }
            }
            return null;
        }

        public int GetValueInteger(string name, string category, int defaultValue)
        {
            int v;
            return int.TryParse(Get(name, category), out v) ? v : defaultValue;
        }

        public bool GetValueBool(string name, string category, bool defaultValue)
        {
            bool v;
            return bool.TryParse(Get(name, category), out v) ? v : defaultValue;
        }

        public Keys GetValueKey(string name, string category, Keys defaultValue)
        {
            Keys v;
            return Enum.TryParse(Get(name, category), true, out v) ? v : defaultValue;
        }
    }

    public static class World
    {
        public static Weather Weather;
        public static List<Object> Objects = new List<Object>();

        /// <summary>
        /// The position is ignored and only the model is recorded, whereas the game spawns the prop
        /// at the given world coordinates.
        /// </summary>
        public static Object CreateObject(Model model, Vector3 position)
        {
            Object o = new Object { Model = model };
            Objects.Add(o);
            Host.Log("created " + model.Name);
            return o;
        }
    }

    public class Object
    {
        public Model Model;
        public Ped AttachedTo;

        /// <summary>
        /// Only the ped is kept; the bone, offset and rotation are ignored, unlike the game, which
        /// places the prop by them.
        /// </summary>
        public void AttachToPed(Ped ped, Bone bone, Vector3 position, Vector3 rotation)
        {
            AttachedTo = ped;
            Host.Log(Model.Name + " attached to " + bone);
        }

        public void Detach()
        {
            AttachedTo = null;
            Host.Log(Model.Name + " detached");
        }

        public void NoLongerNeeded()
        {
            Host.Log(Model.Name + " no longer needed");
        }

        public void Delete()
        {
            World.Objects.Remove(this);
            Host.Log(Model.Name + " deleted");
        }
    }

    public class Vehicle
    {
    }

    public class Player
    {
        public Ped Character = new Ped();
        public bool CanControlCharacter = true;
    }

    public class Ped
    {
        public PedTasks Task = new PedTasks();
        public PedAnimation Animation = new PedAnimation();
        public WeaponCollection Weapons = new WeaponCollection();
        public Vehicle CurrentVehicle;
        public bool isGettingIntoAVehicle, isInWater, isDead, isInAir, isShooting, isInCombat;

        // プレイヤーは原点で北を向いて立つ
        public Vector3 GetOffsetPosition(Vector3 offset)
        {
            // Returns the offset unchanged, whereas the game adds it to the ped's position and
            // heading to give world coordinates.
            return offset;
        }
    }

    public class PedTasks
    {
        public void ClearAll()
        {
            Host.Log("tasks cleared");
        }
    }

    public class PedAnimation
    {
        public void Play(AnimationSet set, string name, float speed, AnimationFlags flags)
        {
            Host.Log("animation " + set.Name + " " + name);
        }
    }

    public class WeaponCollection
    {
        public Weapon CurrentType;
    }
}

namespace GTA.Native
{
    public static class Function
    {
        public static T Call<T>(string name, params object[] args)
        {
            // Any native other than IS_INTERIOR_SCENE throws in this stub, whereas the game's
            // Function.Call runs any native by name.
            if (name != "IS_INTERIOR_SCENE")
            {
                throw new NotSupportedException(name);
            }
            return (T)Convert.ChangeType(Host.Interior ? 1 : 0, typeof(T));
        }
    }
}
