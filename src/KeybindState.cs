using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UtilitiesPP
{
    /// <summary>
    /// Shared keybind state for Utilities++.
    ///
    /// Registers the mod's gameplay keybinds with KeybindFramework, which is located through
    /// reflection. The Overlord window toggle is only added to the registration when this mod
    /// wins the Overlord keybind-owner claim.
    /// <see cref="ComboDownNow"/> checks the bound primary and secondary combos for an action,
    /// falling back to the defaults when KeybindFramework is not loaded.
    /// </summary>
    public static class KeybindState
    {
        /// <summary>
        /// MOD_ID is both the key for the Overlord ownership claim and the mod id passed in every
        /// KeybindFramework call.
        /// </summary>
        private const string MOD_ID = "utilities-plus-plus";
        private const string DISPLAY = "Utilities++";
        /// <summary>
        /// Joins the eight fields of a descriptor into the single string RegisterRaw receives, so
        /// no field value may contain this sequence.
        /// </summary>
        private const string SEP = "~|~";

        // KeybindFramework reflection
        private static MethodInfo s_getCombo;
        private static MethodInfo s_getComboSecondary;

        // Ownership
        private static bool s_initialized;
        private static bool s_isOverlordOwner;

        /// <summary>
        /// Reading this runs Register first, so the Overlord claim has been made before the answer
        /// is returned.
        /// </summary>
        public static bool IsOverlordOwner
        {
            get
            {
                if (!s_initialized) Register();
                return s_isOverlordOwner;
            }
        }

        // Returns the default combo for a given action id. Mirror of Register's Descriptors
        // defaultCombo column so a Reset button can reapply the same default that the registry
        // started with.
        public static string DefaultOf(string id)
        {
            // The Overlord toggle is not in Descriptors, so its default lives here and must match
            // the literal used in Register.
            if (id == "Overlord_ToggleWindow") return "LeftAlt + W";
            if (id == "Util_HeightUp" || id == "Util_HeightDown")
            {
                // With DesignerToolkitLoaded, only the two plain height keys move to LeftControl +
                // PageUp/PageDown. The bottom variants keep their Shift defaults from the table.
                if (BlueprintBuildersState.DesignerToolkitLoaded)
                {
                    if (id == "Util_HeightUp") return "LeftControl + PageUp";
                    return "LeftControl + PageDown";
                }
            }
            // Column 3 is the default combo. An unknown id gets "None", which TryParseDiscrete
            // treats as unbound.
            foreach (var d in Descriptors)
                if (d[0] == id) return d[3];
            return "None";
        }

        // Keybind descriptors: id, name, mode, default combo, secondary default, category, description.
        private static readonly string[][] Descriptors = new string[][]
        {
            // --- Tools (Utilities) ---
            new[] { "Util_EfficiencyToggle",     "Toggle efficiency overlay",    "Discrete",  "LeftControl + E",          "",              "Tools",  "Show or hide the live efficiency status label above each machine."      },
            new[] { "Util_SurplusCycle",         "Cycle Surplus Power modes",     "Discrete",  "LeftControl + S",          "",              "Tools",  "Cycle through the Surplus Power modes."                                },
            new[] { "Util_CancelDeconstruct",    "Cancel Deconstruction",        "Discrete",  "LeftShift + LeftAlt + D", "",              "Tools",  "Start the drag tool that cancels deconstruction on everything inside the box."},
            // --- View/Layers (Utilities) ---
            new[] { "Util_HeightUp",             "Show one more belt/pipe level","Discrete",  "PageUp",                   "",              "View/Layers", "Reveal one more belt/pipe elevation level in the height filter." },
            new[] { "Util_HeightDown",           "Hide one more belt/pipe level","Discrete",  "PageDown",                 "",              "View/Layers", "Hide the topmost belt/pipe elevation level in the height filter."  },
            new[] { "Util_HeightUpBottom",       "Show one more belt/pipe level from bottom", "Discrete",  "LeftShift + PageUp",   "", "View/Layers", "Reveal one more belt/pipe elevation level in the height filter, starting from the bottom instead of the top." },
            new[] { "Util_HeightDownBottom",     "Hide one more belt/pipe level from bottom", "Discrete",  "LeftShift + PageDown", "", "View/Layers", "Hide the bottommost belt/pipe elevation level in the height filter, instead of the topmost." },
            // --- Vehicles (Utilities) ---
            new[] { "Util_VehicleMover",         "Mass Vehicle Mover",           "Discrete",  "LeftShift + M",            "",              "Vehicles", "Start the drag-select tool to move vehicles in an area." },
            new[] { "Util_MassRecover",          "Mass Recover",                 "Discrete",  "LeftShift + R",            "",              "Vehicles", "Start the drag-select tool to recover vehicles in an area." },
            new[] { "Util_CycleVehicleType",     "Cycle vehicle type",           "Discrete",  "LeftAlt + T",              "",              "Vehicles", "Cycle the vehicle type picked for Mass Vehicle Mover / Mass Recover."     },
            new[] { "Util_SelectAllVehicleTypes","Select all vehicle types",    "Discrete",  "LeftAlt + A",              "",              "Vehicles", "Reset Mass Vehicle Mover / Mass Recover to affect all vehicle types."      },
        };

        public static void Register()
        {
            if (s_initialized) return;
            // This is set before any work, so registration is attempted at most once, even when
            // discovery returns early or throws. A framework loaded after this call is never
            // picked up.
            s_initialized = true;
            // Claim-first, so IsOverlordOwner is valid before any register.
            s_isOverlordOwner = CyleRio.Overlord.OverlordHub.ClaimKeybindOwner(MOD_ID);
            try
            {
                // Discover KeybindFramework
                Type apiType = null;
                // The first loaded assembly that defines the API type wins.
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    apiType = asm.GetType("KeybindFramework.KeybindFrameworkApi");
                    if (apiType != null) break;
                }
                if (apiType == null) return;

                // Either getter may be null. ComboFor and SecondaryFor then use their fallbacks.
                s_getCombo = apiType.GetMethod("GetCombo", new Type[] { typeof(string), typeof(string) });
                s_getComboSecondary = apiType.GetMethod("GetComboSecondary", new Type[] { typeof(string), typeof(string) });

                var registerRaw = apiType.GetMethod("RegisterRaw", new Type[] { typeof(string), typeof(string), typeof(string[]) });
                // Without RegisterRaw nothing is registered, but the combo getters found above
                // stay set.
                if (registerRaw == null) return;

                // Build descriptors + optional Overlord toggle last.
                var descriptors = new List<string>();
                foreach (var d in Descriptors)
                {
                    // The fields are id, translated name, mode, default, secondary default,
                    // translated category, an empty seventh field and translated description. The
                    // default comes from DefaultOf rather than d[3], so the toolkit-dependent
                    // height defaults are what gets registered.
                    descriptors.Add(string.Join(SEP, new[] { d[0], ModTranslation.Get(d[1]), d[2], DefaultOf(d[0]), d[4], ModTranslation.Get(d[5]), "", ModTranslation.Get(d[6]) }));
                }
                // Only the claim owner registers the Overlord toggle, and it is appended after all
                // gameplay binds.
                if (s_isOverlordOwner)
                {
                    descriptors.Add(string.Join(SEP, new[] { "Overlord_ToggleWindow", ModTranslation.Get("Toggle the Overlord window"), "Discrete", "LeftAlt + W", "", ModTranslation.Get("Window"), "", ModTranslation.Get("Open or close the Bradelin++ Overlord window.") }));
                }
                if (descriptors.Count == 0) return;
                // RegisterRaw is static, so the invoke target is null.
                registerRaw.Invoke(null, new object[] { MOD_ID, DISPLAY, descriptors.ToArray() });
            }
            catch { }
        }

        // ── Registry access ──────────────────────────────────────────────────

        private static string ComboFor(string id)
        {
            try
            {
                if (s_getCombo != null)
                {
                    // A null or empty result, a non-string result, or a throw all fall back to the
                    // built-in default.
                    var r = s_getCombo.Invoke(null, new object[] { MOD_ID, id }) as string;
                    if (!string.IsNullOrEmpty(r)) return r;
                }
            }
            catch { }
            return DefaultOf(id);
        }

        private static string SecondaryFor(string id)
        {
            try
            {
                if (s_getComboSecondary != null)
                {
                    var r = s_getComboSecondary.Invoke(null, new object[] { MOD_ID, id }) as string;
                    if (!string.IsNullOrEmpty(r)) return r;
                }
            }
            catch { }
            // Without a bound secondary the answer is "None". With no framework, only the primary
            // defaults can fire.
            return "None";
        }

        // ── Combo parsing (Discrete mode) ────────────────────────────────────

        private static bool IsModifier(KeyCode k)
        {
            switch (k)
            {
                case KeyCode.LeftShift:  case KeyCode.RightShift:
                case KeyCode.LeftControl:case KeyCode.RightControl:
                case KeyCode.LeftAlt:    case KeyCode.RightAlt:
                case KeyCode.LeftCommand:case KeyCode.RightCommand:
                case KeyCode.AltGr:
                case KeyCode.LeftWindows:case KeyCode.RightWindows:
                    return true;
            }
            return false;
        }

        private static bool AltGrDown()
        {
            try { return Input.GetKey(KeyCode.AltGr); } catch { return false; }
        }

        private static bool RightAltDown()
        {
            if (Input.GetKey(KeyCode.RightAlt)) return true;
            // AltGr counts as right Alt only while LeftAlt is up, so LeftAlt plus AltGr is not
            // read as both Alt keys.
            return AltGrDown() && !Input.GetKey(KeyCode.LeftAlt);
        }

        private static bool LeftCtrlMatches(bool required)
        {
            bool held = Input.GetKey(KeyCode.LeftControl);
            // While right Alt is down, a held LeftControl is accepted whether or not the combo
            // asks for it, since AltGr can be reported as LeftControl plus right Alt.
            if (held && RightAltDown()) return true;
            return required == held;
        }

        private static bool HeldModifier(KeyCode mod)
        {
            // AltGr and RightAlt are treated as the same key.
            if (mod == KeyCode.AltGr || mod == KeyCode.RightAlt)
                return RightAltDown();
            return Input.GetKey(mod);
        }

        // Parse a combo string like "LeftControl + LeftShift + N" into the main non-modifier key
        // and a list of modifiers. Returns false when the combo has no main key.
        private static bool TryParseDiscrete(string combo, out KeyCode mainKey, out List<KeyCode> mods)
        {
            mainKey = KeyCode.None;
            mods = new List<KeyCode>();
            if (string.IsNullOrWhiteSpace(combo)) return false;
            var trimmed = combo.Trim();
            if (trimmed == "None") return false; // explicit unbind

            var tokens = trimmed.Split('+');
            foreach (var raw in tokens)
            {
                var tok = raw.Trim();
                if (tok.Length == 0) continue;
                KeyCode kc;
                // Enum.TryParse is case-sensitive here, and tokens that name no KeyCode are
                // dropped. A misspelt modifier is therefore ignored, while a misspelt main key
                // makes the combo fail.
                if (!Enum.TryParse(tok, out kc)) continue;
                if (IsModifier(kc)) mods.Add(kc);
                else mainKey = kc;
            }
            return mainKey != KeyCode.None;
        }

        private static bool ModifiersMatchExactly(List<KeyCode> mods)
        {
            // Matching is exact: every Ctrl, Shift and Alt side not listed must be up. For
            // example, "LeftControl + E" does not fire while Shift is also held.
            bool wantLeftCtrl = false, wantRightCtrl = false, wantLeftShift = false, wantRightShift = false, wantLeftAlt = false, wantRightAlt = false;
            foreach (var m in mods)
            {
                switch (m)
                {
                    // AltGr and RightAlt both set wantRightAlt.
                    case KeyCode.AltGr:        wantRightAlt = true; break;
                    case KeyCode.LeftControl:  wantLeftCtrl = true; break;
                    case KeyCode.RightControl: wantRightCtrl = true; break;
                    case KeyCode.LeftShift:    wantLeftShift = true; break;
                    case KeyCode.RightShift:   wantRightShift = true; break;
                    case KeyCode.LeftAlt:      wantLeftAlt = true; break;
                    case KeyCode.RightAlt:     wantRightAlt = true; break;
                    default:
                        // Command and Windows keys must be held when listed, but they are not
                        // required to be up when unlisted.
                        if (!HeldModifier(m)) return false;
                        break;
                }
            }
            return LeftCtrlMatches(wantLeftCtrl)
                   && wantRightCtrl  == Input.GetKey(KeyCode.RightControl)
                   && wantLeftShift  == Input.GetKey(KeyCode.LeftShift)
                   && wantRightShift == Input.GetKey(KeyCode.RightShift)
                   && wantLeftAlt    == Input.GetKey(KeyCode.LeftAlt)
                   && wantRightAlt   == RightAltDown();
        }

        private static bool ComboDown(string combo)
        {
            KeyCode mainKey;
            List<KeyCode> mods;
            if (!TryParseDiscrete(combo, out mainKey, out mods)) return false;
            if (!ModifiersMatchExactly(mods)) return false;
            // GetKeyDown is true only on the frame the main key goes down. Modifiers must be
            // pressed first, and holding the key does not repeat the action.
            return Input.GetKeyDown(mainKey);
        }

        // Public helper used by handlers in THIS mod (gameplay keybinds, not the overlord).
        // Returns true if EITHER primary or secondary bound combo for __id__ is down at this frame.
        // Callers that need state reads (Input.GetKey[Down][Up]) raw should NOT use this and
        // instead poll Input directly.
        // Suppresses matches for ~1 frame after a keybind capture was recorded, so the keypress
        // that commits a capture doesn't also fire the action.
        public static bool ComboDownNow(string id)
        {
            // The capture frame is read from an AppDomain slot so it can be shared across mod
            // assemblies. Example: a capture stored at frame 100 suppresses frames 100 and 101,
            // and matching resumes at 102. A missing or non-int value suppresses nothing.
            object cap = AppDomain.CurrentDomain.GetData("CyleRio_KeybindCapturingFrame");
            if (cap is int capturedFrame && (Time.frameCount - capturedFrame) <= 1) return false;
            if (!s_initialized) Register(); // honour claim-first if registration hasn't run yet
            if (ComboDown(ComboFor(id))) return true;
            // The secondary combo is read only when the primary did not fire.
            return ComboDown(SecondaryFor(id));
        }
    }
}
