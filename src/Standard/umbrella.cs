/*
 * Automatic umbrella handling, driven by a timer check and a manual key toggle. The umbrella
 * script runs its check every three seconds. In automatic mode it takes out a prop when the
 * weather is Raining, Drizzle or ThunderStorm and the character is outdoors, unarmed, controllable
 * and out of vehicles and water. TakeUmbrella then blocks in its own loop until a condition puts
 * the prop away. The static flags Manualmode, umbHolding and ManualUmbHold are shared with the
 * ManualFuncton key handler, which flips them so that the loop or the next check reacts.
 */
using System;
using GTA;
using GTA.Native;
using System.Windows.Forms;

namespace umbrellaCS
{
    public class umbrella : Script
    {
        /// <summary>
        /// These three flags are public static because ManualFuncton writes them; clearing
        /// umbHolding from there ends the holding loop at its next pass.
        /// </summary>
        public static bool umbHolding = false;
        public static bool Manualmode = false;
        public static bool ManualUmbHold = false;
        private string tenki = null;
        /// <summary>
        /// Countdown of holding-loop passes that spaces out animation replays; 0 means the hold
        /// animation must be played again.
        /// </summary>
        private int umbcount = 0;
        /// <summary>
        /// Result of IS_INTERIOR_SCENE; 0 is treated as outdoors and 1 as indoors.
        /// </summary>
        private int isinterior = 0;

        GTA.Object brollie = null;
        Model UmbrellaModel = "EC_CHAR_BROLLIE";

        AnimationSet animClose = new AnimationSet("amb@umbrella_close");
        AnimationSet animFFat = new AnimationSet("amb@umbrella_f_fat");
        AnimationSet animHold = new AnimationSet("amb@umbrella_hold");
        AnimationSet animIdlA = new AnimationSet("amb@umbrella_idl_a");
        AnimationSet animIdlB = new AnimationSet("amb@umbrella_idl_b");
        AnimationSet animOpenA = new AnimationSet("amb@umbrella_open_a");
        AnimationSet animOpenB = new AnimationSet("amb@umbrella_open_b");

        AnimationFlags animflags = AnimationFlags.Unknown12
                                 | AnimationFlags.Unknown11
                                 | AnimationFlags.Unknown09;

        /// <summary>
        /// Same as animflags plus Unknown06; used only for the hold and look-around animations
        /// played inside the holding loop.
        /// </summary>
        AnimationFlags animflags2 = AnimationFlags.Unknown12
                                  | AnimationFlags.Unknown11
                                  | AnimationFlags.Unknown09
                                  | AnimationFlags.Unknown06;

        /// <summary>
        /// Config value from 1 to 17 that selects the prop model; any other value keeps the
        /// EC_CHAR_BROLLIE default from the field initializer.
        /// </summary>
        int UmbrellaModelNo = 1;
        bool RandomMode = false;

        public umbrella()
        {
            UmbrellaModelNo = Settings.GetValueInteger("UMBRELLA_MODEL", "CONFIG", 1);
            RandomMode = Settings.GetValueBool("RANDOM_MODEL", "CONFIG", false);

            // The same 1 to 17 table is repeated in TakeUmbrella for random mode, so a new model
            // must be added to both.
            if (UmbrellaModelNo == 1) { UmbrellaModel = "EC_CHAR_BROLLIE"; }
            else if (UmbrellaModelNo == 2) { UmbrellaModel = "EC_CHAR_BROLLIE02"; }
            else if (UmbrellaModelNo == 3) { UmbrellaModel = "EC_CHAR_BROLLIE03"; }
            else if (UmbrellaModelNo == 4) { UmbrellaModel = "W_CUE"; }
            else if (UmbrellaModelNo == 5) { UmbrellaModel = "AMB_WATERCAN"; }
            else if (UmbrellaModelNo == 6) { UmbrellaModel = "AMB_STOPSIGN"; }
            else if (UmbrellaModelNo == 7) { UmbrellaModel = "AMB_CLIPBOARD"; }
            else if (UmbrellaModelNo == 8) { UmbrellaModel = "AMB_SLEDGEHAMMER"; }
            else if (UmbrellaModelNo == 9) { UmbrellaModel = "AMB_RAKE"; }
            else if (UmbrellaModelNo == 10) { UmbrellaModel = "AMB_PICKAXE"; }
            else if (UmbrellaModelNo == 11) { UmbrellaModel = "AMB_ICECONE01"; }
            else if (UmbrellaModelNo == 12) { UmbrellaModel = "CJ_SAXF"; }
            else if (UmbrellaModelNo == 13) { UmbrellaModel = "AMB_SPANNER"; }
            else if (UmbrellaModelNo == 14) { UmbrellaModel = "AMB_NEWSPAPER_2"; }
            else if (UmbrellaModelNo == 15) { UmbrellaModel = "AMB_DRILL"; }
            else if (UmbrellaModelNo == 16) { UmbrellaModel = "AMB_BROOM"; }
            else if (UmbrellaModelNo == 17) { UmbrellaModel = "AMB_BOOKOPEN"; }

            // After an initial three-second wait, WeatherCheck is run once every 3000 ms.
            Wait(3000);
            Interval = 3000;
            Tick += WeatherCheck;
        }

        private void WeatherCheck(object sender, EventArgs e)
        {
            if (!Manualmode)
            {
                //天候検査
                tenki = World.Weather.ToString();
                // The weather enum is compared by its name string, so only these three names count
                // as rain.
                if ((tenki == "Raining") || (tenki == "Drizzle") || (tenki == "ThunderStorm"))
                {
                    //屋外
                    isinterior = Function.Call<int>("IS_INTERIOR_SCENE");

                    //武器を持ってない 移動・戦闘中でない は傘をさす
                    if (((isinterior == 0)
                        && (Player.Character.Weapons.CurrentType == Weapon.Unarmed)
                        && (Player.CanControlCharacter)
                        && (!Exists(Player.Character.CurrentVehicle)) && (!Player.Character.isGettingIntoAVehicle) && (!Player.Character.isInWater))
                        || Player.Character.isDead)
                    {
                        // The umbrella is taken only if one isn't already held. umbcount is reset
                        // so that the first loop pass plays the hold animation.
                        if (!umbHolding)
                        {
                            umbcount = 0;
                            TakeUmbrella();
                        }
                    }
                    else
                    {
                        // Drawing a weapon, losing control or being indoors during rain puts the
                        // umbrella away.
                        if (umbHolding) { CloseUmb(); }
                        umbHolding = false;
                    }
                }
                else
                {
                    if (umbHolding) { CloseUmb(); }
                }
            }
            else
            {
                // In manual mode with the umbrella held, nothing happens here; the loop in
                // TakeUmbrella keeps running on its own.
                if (umbHolding)
                {
                }
                else
                {
                    // In manual mode the weather is ignored, and the umbrella comes out once the
                    // key handler has set ManualUmbHold.
                    if (ManualUmbHold)
                    {
                        umbcount = 0;
                        TakeUmbrella();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the character's tasks and plays the close animation. It waits one second for that
        /// animation before deleting the prop, and only then clears umbHolding.
        /// </summary>
        private void CloseUmb()
        {
            Player.Character.Task.ClearAll();
            Player.Character.Animation.Play(animFFat, "umbrella_close", 4.0f, animflags);
            Wait(1000);
            brollie.Delete();
            umbHolding = false;
        }

        private void TakeUmbrella()
        {
            //傘を出す
            Player.Character.Animation.Play(animOpenA, "stand_lookatsky", 4.0f, animflags);
            Wait(1000);

            if (RandomMode)
            {
                // Random.Next excludes its upper bound, so this yields 1 to 17, matching every
                // entry of the table below.
                UmbrellaModelNo = new Random().Next(1, 18);
                if (UmbrellaModelNo == 1) { UmbrellaModel = "EC_CHAR_BROLLIE"; }
                else if (UmbrellaModelNo == 2) { UmbrellaModel = "EC_CHAR_BROLLIE02"; }
                else if (UmbrellaModelNo == 3) { UmbrellaModel = "EC_CHAR_BROLLIE03"; }
                else if (UmbrellaModelNo == 4) { UmbrellaModel = "W_CUE"; }
                else if (UmbrellaModelNo == 5) { UmbrellaModel = "AMB_WATERCAN"; }
                else if (UmbrellaModelNo == 6) { UmbrellaModel = "AMB_STOPSIGN"; }
                else if (UmbrellaModelNo == 7) { UmbrellaModel = "AMB_CLIPBOARD"; }
                else if (UmbrellaModelNo == 8) { UmbrellaModel = "AMB_SLEDGEHAMMER"; }
                else if (UmbrellaModelNo == 9) { UmbrellaModel = "AMB_RAKE"; }
                else if (UmbrellaModelNo == 10) { UmbrellaModel = "AMB_PICKAXE"; }
                else if (UmbrellaModelNo == 11) { UmbrellaModel = "AMB_ICECONE01"; }
                else if (UmbrellaModelNo == 12) { UmbrellaModel = "CJ_SAXF"; }
                else if (UmbrellaModelNo == 13) { UmbrellaModel = "AMB_SPANNER"; }
                else if (UmbrellaModelNo == 14) { UmbrellaModel = "AMB_NEWSPAPER_2"; }
                else if (UmbrellaModelNo == 15) { UmbrellaModel = "AMB_DRILL"; }
                else if (UmbrellaModelNo == 16) { UmbrellaModel = "AMB_BROOM"; }
                else if (UmbrellaModelNo == 17) { UmbrellaModel = "AMB_BOOKOPEN"; }
            }

            //傘を出す
            while (!Exists(brollie))
            {
                // The prop is created 100 units below the character and retried every 50 ms until
                // it exists. It is attached to the left hand only after the open animation has
                // started.
                brollie = World.CreateObject(UmbrellaModel, Player.Character.GetOffsetPosition(new Vector3(0.0f, 0.0f, -100.0f)));
                Wait(50);
            }
            Player.Character.Animation.Play(animFFat, "umbrella_open", 2.0f, animflags);
            Wait(500);
            brollie.AttachToPed(Player.Character, Bone.LeftHand, new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f));
            Wait(500);
            umbHolding = true;

            // Each pass waits about 200 to 300 ms. The loop exits through one of the returns
            // below, or falls through to the close when umbHolding is cleared elsewhere.
            while (umbHolding)
            {
                //操作不能
                if (((Exists(Player.Character.CurrentVehicle))
                    || (Player.Character.isGettingIntoAVehicle)
                    || (Player.Character.isInWater)))
                {
                    // On entering a vehicle or water, the prop is deleted without the close
                    // animation. Both manual flags are reset so that automatic mode takes over
                    // again.
                    Player.Character.Task.ClearAll();
                    Wait(750);
                    brollie.Delete();
                    umbHolding = false;
                    Manualmode = false;
                    ManualUmbHold = false;
                    return;
                }
                if (!Manualmode)
                {
                    //室内確認
                    isinterior = Function.Call<int>("IS_INTERIOR_SCENE");
                    if ((isinterior == 1) && (!Manualmode))
                    {
                        CloseUmb();
                        umbHolding = false;
                        return;
                    }
                }
                // Drawing a weapon ends holding. While airborne the prop is deleted at once,
                // because the close animation is skipped.
                if ((Player.Character.Weapons.CurrentType != Weapon.Unarmed))
                {
                    //傘を閉じる
                    if (!Player.Character.isInAir)
                    {
                        CloseUmb();
                    }
                    else
                    {
                        brollie.Delete();
                    }
                    umbHolding = false;
                    Manualmode = false;
                    ManualUmbHold = false;
                    return;
                }

                //射撃・戦闘中
                if (((Player.Character.isInAir) || (Player.Character.isShooting) || (Player.Character.isInCombat)))
                {
                    // Shooting, combat or being airborne interrupts the hold animation. Resetting
                    // umbcount makes it replay on the first calm pass.
                    Player.Character.Task.ClearAll();
                    Wait(300);
                    umbcount = 0;
                }
                else if (umbcount == 0)
                {
                    // Worked cycle: umbcount is set to 30, then counts down by one per 200 ms
                    // pass. At 10 the look-around plays, and on reaching 0 the hold replays, which
                    // gives about 31 passes, roughly six seconds per cycle.
                    Player.Character.Animation.Play(animHold, "walk_hold", 4.0f, animflags2); umbcount = 30;
                    Wait(200);
                }
                else if (umbcount == 10)
                {
                    Player.Character.Animation.Play(animIdlB, "walk_lookaround", 0.5f, animflags2);
                    umbcount--;
                    Wait(200);
                }
                else
                {
                    umbcount--;
                    Wait(200);
                }
                if (!Manualmode)
                {
                    //天候検査
                    tenki = World.Weather.ToString();
                    // In automatic mode the umbrella is closed as soon as the weather leaves the
                    // three rain states.
                    if ((tenki != "Raining") && (tenki != "Drizzle") && (tenki != "ThunderStorm"))
                    {
                        CloseUmb();
                        umbHolding = false;
                        return;
                    }
                }
                if (Player.Character.isDead)
                {
                    //死亡
                    brollie.Detach();
                    brollie.NoLongerNeeded();
                    umbHolding = false;
                    Manualmode = false;
                    ManualUmbHold = false;
                    return;
                }
            }
            //傘を閉じる
            CloseUmb();
            umbHolding = false;
        }
    }

    /// <summary>
    /// Handles the toggle key. It drives the umbrella script only through its static flags and
    /// never touches the prop itself.
    /// </summary>
    public class ManualFuncton : Script
    {
        public ManualFuncton()
        {
            Interval = 3000;
            KeyDown += ManualFuncton_KeyDown;
        }

        private void ManualFuncton_KeyDown(object sender, GTA.KeyEventArgs e)
        {
            // The key is read from the settings on every key press, with U as the default.
            Keys umbrellaKey = Settings.GetValueKey("UMBRELLA_KEY", "CONFIG", Keys.U);
            if (e.Key == umbrellaKey)
            {
                //傘を閉じる

                if ((!umbrella.Manualmode) && (umbrella.umbHolding))
                {
                    umbrella.Manualmode = true;
                    umbrella.umbHolding = false;
                }
                else if ((umbrella.Manualmode) && (!umbrella.umbHolding))
                {
                    umbrella.Manualmode = false;
                }
                //傘を差す
                else if ((!umbrella.Manualmode) && (!umbrella.umbHolding))
                {
                    umbrella.Manualmode = true;
                    umbrella.ManualUmbHold = true;
                }
                else
                {
                    umbrella.Manualmode = false;
                    umbrella.umbHolding = false;
                    umbrella.ManualUmbHold = false;
                }
            }
        }
    }
}
