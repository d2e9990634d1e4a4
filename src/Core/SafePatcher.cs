using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;

namespace PaintBrush.Core
{
    // Runtime safety: every patch type is tagged with a feature, and a feature
    // whose patches no longer fit the game is switched off at startup instead
    // of failing on every call.
    //
    // A patch fits when Harmony can apply it and everything its code reaches
    // in the mod resolves against the game. A patch that doesn't fit takes its
    // whole feature down with it. Untagged patches are the ones the mod can't
    // do without: if one of them doesn't fit, the whole mod is switched off.
    //
    // Every patched method also gets a guard finalizer: a missing member or
    // type found later, at runtime, turns off the feature it came from (or the
    // mod, for an untagged patch) instead of failing on every call.
    internal static class SafePatcher
    {
        private const string DebugSection = "Debug";
        private const string DisabledFeaturesKey = "DisabledFeatures";

        private static readonly Assembly OurAssembly = typeof(SafePatcher).Assembly;
        /// <summary>
        /// Found by name, so renaming Guard leaves this null. Unpatch and FindOwners compare patch
        /// methods against it to tell the guard from real patches.
        /// </summary>
        private static readonly MethodInfo GuardMethod = AccessTools.Method(typeof(SafePatcher), "Guard");

        // [HarmonyPatch] type -> its feature (null for the ones that must hold).
        private static readonly Dictionary<Type, string> Owners = new Dictionary<Type, string>();
        /// <summary>
        /// Feature name to its patch types, in the order they were found. PatchAll patches them in
        /// that order.
        /// </summary>
        private static readonly Dictionary<string, List<Type>> Features = new Dictionary<string, List<Type>>();
        /// <summary>
        /// Features switched off from the config, by a patch that didn't fit, or by the guard at
        /// runtime. Once a feature is added it is never taken back out.
        /// </summary>
        private static readonly HashSet<string> Off = new HashSet<string>();

        // What each method of the mod calls or uses, for the dependency test.
        private static readonly Dictionary<MethodBase, List<MethodBase>> Callees =
            new Dictionary<MethodBase, List<MethodBase>>();

        /// <summary>
        /// Every opcode keyed by its Value. Two-byte opcodes carry 0xFE in the high byte, so the
        /// ceq bytes 0xFE 0x01 give the key (short)0xFE01.
        /// </summary>
        private static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes).GetFields(
                BindingFlags.Public | BindingFlags.Static)
            .Select(field => (OpCode)field.GetValue(null))
            .ToDictionary(code => code.Value);

        /// <summary>
        /// Set by PatchAll. Guard, Unpatch and TurnModOff use them, so PatchAll must run before any
        /// of them.
        /// </summary>
        private static Harmony _harmony;
        private static ManualLogSource _log;

        // False until the needed patches are in, and once the mod is off for
        // good (a needed patch didn't fit, at startup or at runtime).
        public static bool ModEnabled { get; private set; }

        // A feature that is on.
        public static bool IsOn(string feature) => ModEnabled && Features.ContainsKey(feature) && !Off.Contains(feature);

        /// <summary>
        /// Returns false only when a needed patch doesn't fit, and the mod is then unpatched. A
        /// feature that fails only switches itself off and still returns true.
        /// </summary>
        public static bool PatchAll(Harmony harmony, ConfigFile config, ManualLogSource log)
        {
            _harmony = harmony;
            _log = log;

            var needed = new List<Type>();
            foreach (var type in AccessTools.GetTypesFromAssembly(OurAssembly))
            {
                // Only types that carry [HarmonyPatch] themselves.
                if (!type.IsDefined(typeof(HarmonyPatch), false)) continue;
                var name = type.GetCustomAttribute<FeatureAttribute>()?.Name;
                Owners[type] = name;
                if (name == null) needed.Add(type);
                else if (Features.TryGetValue(name, out var types)) types.Add(type);
                else Features[name] = new List<Type> { type };
            }

            // Runs after Features is filled: the entry's description lists the features, and names
            // are matched against them.
            var disabled = ReadDisabledFeatures(config);

            // Everything that must hold goes first: a flaw in one of those gets
            // the mod switched off before any feature is patched.
            foreach (var type in needed)
            {
                if (TryPatch(type, out var reason)) continue;
                TurnModOff(type.Name + " couldn't be patched (" + reason + ")");
                return false;
            }
            // Set only once every needed patch is in, so IsOn answers false while the needed
            // patches are still being applied.
            ModEnabled = true;

            foreach (var feature in Features)
            {
                var name = feature.Key;
                var types = feature.Value;
                // A feature turned off in the config is never patched at all.
                if (disabled.Contains(name))
                {
                    Off.Add(name);
                    _log.LogInfo("Feature \"" + name + "\" is off: turned off in the config.");
                    continue;
                }
                foreach (var type in types)
                {
                    if (TryPatch(type, out var reason)) continue;

                    Off.Add(name);
                    // Also takes out the feature's patch types that were applied earlier in this
                    // loop. A feature is either fully in or fully out.
                    Unpatch(types);
                    _log.LogError("Feature \"" + name + "\" is off: " + type.Name
                                  + " couldn't be patched (" + reason
                                  + "). The game may have changed; the rest of the mod still works.");
                    // The feature's remaining types are never tried.
                    break;
                }
            }
            // Runs last, so only methods that still hold a patch of ours get a guard.
            AddGuards();

            return true;
        }

        // The features named in the config's DisabledFeatures entry, matched
        // without regard to case; unknown names are reported.
        private static HashSet<string> ReadDisabledFeatures(ConfigFile config)
        {
            var disabled = new HashSet<string>();
            // With no features, no config entry is bound.
            if (Features.Count == 0) return disabled;

            var names = string.Join(", ", Features.Keys);
            var entry = config.Bind(DebugSection, DisabledFeaturesKey, "",
                "For testing: features to turn off, separated by commas. Leave empty to play normally. " +
                "Features: " + names + ".");
            // For "a, ,B": both are trimmed, the empty item is skipped, and "B" matches a feature
            // "b".
            foreach (var item in entry.Value.Split(','))
            {
                var name = item.Trim();
                if (name.Length == 0) continue;
                var feature = Features.Keys.FirstOrDefault(key =>
                    string.Equals(key, name, StringComparison.OrdinalIgnoreCase));
                // Stored under the feature's own spelling, so the case-sensitive Contains in
                // PatchAll finds it.
                if (feature != null) { disabled.Add(feature); continue; }
                _log.LogWarning("DisabledFeatures: there is no feature called \"" + name + "\". Features: " + names + ".");
            }
            return disabled;
        }

        // Applies one patch type; if it patched anything, its code is checked
        // against the game as well, and taken back out when that fails.
        private static bool TryPatch(Type type, out string reason)
        {
            try
            {
                var processor = _harmony.CreateClassProcessor(type);
                var patches = processor.Patch();
                // A null or empty result means nothing was patched, so there is nothing to check.
                // The check runs after patching, so a failure must take the patch back out.
                reason = patches?.Count > 0 ? FindMissingMember(type) : null;
                // Only this type is removed; the caller removes the rest of its feature.
                if (reason != null) Unpatch(new List<Type> { type });
                return reason == null;
            }
            catch (Exception e)
            {
                reason = Describe(e);
                return false;
            }
        }

        // Walks everything the patch type (and its nested types) calls in the
        // mod and resolves every member their IL references: a member the game
        // no longer has fails now, instead of on first use.
        private static string FindMissingMember(Type type)
        {
            var todo = new Stack<MethodBase>();
            // The patch type and every type nested in it, at any depth.
            foreach (var candidate in AccessTools.GetTypesFromAssembly(OurAssembly)
                         .Where(candidate => Outermost(candidate) == type))
            {
                foreach (var method in candidate.GetMethods(AccessTools.allDeclared)) todo.Push(method);
                foreach (var method in candidate.GetConstructors(AccessTools.allDeclared)) todo.Push(method);
            }

            var seen = new HashSet<MethodBase>();
            while (todo.Count > 0)
            {
                var method = todo.Pop();
                // Stops on recursion and on methods reached by more than one path.
                if (!seen.Add(method)) continue;
                // Results are cached across patch types, so code shared by several features is
                // read only once. A method that fails to read is not cached and is read again.
                if (!Callees.TryGetValue(method, out var calls))
                {
                    calls = ReadCallees(method, out var unreadable);
                    // A reference in the body could not be resolved: the patch
                    // goes with the feature rather than being reported as fine.
                    if (unreadable != null)
                        return method.DeclaringType?.Name + "." + method.Name + " uses something the game no longer has (" + unreadable + ")";
                    Callees[method] = calls;
                }
                foreach (var call in calls) todo.Push(call);
            }
            return null;
        }

        // What the method's own IL references from the mod, with a generic
        // method taken as its definition.
        private static List<MethodBase> ReadCallees(MethodBase method, out string why)
        {
            why = null;
            var found = new List<MethodBase>();
            var il = method.IsAbstract ? null : method.GetMethodBody()?.GetILAsByteArray();
            if (il == null) return found;

            // Passed so that tokens using the declaring type's or the method's generic parameters
            // can resolve.
            var typeArguments = method.DeclaringType is { IsGenericType: true }
                ? method.DeclaringType.GetGenericArguments()
                : null;
            var methodArguments = method.IsGenericMethod ? method.GetGenericArguments() : null;

            try
            {
                // The tokens are read lazily inside this try, so an IL byte with no known opcode
                // also ends up as a reason.
                foreach (var token in MemberTokens(il))
                {
                    var member = method.Module.ResolveMember(token, typeArguments, methodArguments);
                    // Only methods of the mod are followed. A game member is only resolved, and a
                    // member that no longer exists throws here.
                    if (member is MethodBase reference && reference.DeclaringType?.Assembly == OurAssembly)
                    {
                        // One entry per generic method, whatever its type arguments, so the cache
                        // keys stay unique.
                        found.Add(reference is MethodInfo generic && reference.IsGenericMethod
                            ? generic.GetGenericMethodDefinition()
                            : reference);
                    }
                    // A class of the mod that is touched runs its static
                    // constructor too.
                    var owner = member as Type ?? member.DeclaringType;
                    if (owner?.Assembly == OurAssembly && owner.TypeInitializer != null)
                        found.Add(owner.TypeInitializer);
                }
            }
            catch (Exception e)
            {
                why = Describe(e);
                return null;
            }
            return found;
        }

        private static IEnumerable<int> MemberTokens(byte[] il)
        {
            var position = 0;
            while (position < il.Length)
            {
                // A 0xFE byte starts a two-byte opcode.
                short code = il[position++];
                if (code == 0xFE) code = (short)(0xFE00 | il[position++]);
                var opCode = OpCodesByValue[code];
                switch (opCode.OperandType)
                {
                    case OperandType.InlineField:
                    case OperandType.InlineMethod:
                    case OperandType.InlineTok:
                    case OperandType.InlineType:
                        // The 4-byte metadata token, read little-endian, which matches
                        // BitConverter on the platforms Unity runs on.
                        yield return BitConverter.ToInt32(il, position);
                        position += 4;
                        break;
                    case OperandType.ShortInlineBrTarget:
                    case OperandType.ShortInlineI:
                    case OperandType.ShortInlineVar:
                        position += 1;
                        break;
                    case OperandType.InlineVar:
                        position += 2;
                        break;
                    case OperandType.InlineI8:
                    case OperandType.InlineR:
                        position += 8;
                        break;
                    case OperandType.InlineSwitch:
                        // A 4-byte count followed by that many 4-byte targets. Three targets take
                        // 4 + 12 = 16 bytes.
                        position += 4 + BitConverter.ToInt32(il, position) * 4;
                        break;
                    case OperandType.InlineNone:
                        break;
                    // The rest all take 4 bytes: long branch targets, int32, float32, and string
                    // and signature tokens. Those tokens are skipped because they name no member.
                    default:
                        position += 4;
                        break;
                }
            }
        }

        // Removes the patches of the given types; a guard left alone on a
        // method goes too.
        private static void Unpatch(List<Type> types)
        {
            // A snapshot, because unpatching changes the set of patched methods.
            foreach (var original in _harmony.GetPatchedMethods().ToList())
            {
                foreach (var patch in OurPatches(original).ToList())
                {
                    // Outermost, so patch methods declared in nested types count for their patch
                    // type.
                    if (types.Contains(Outermost(patch.DeclaringType))) _harmony.Unpatch(original, patch);
                }
                // A guard is never left on a method with no other patch of ours.
                if (OurPatches(original).All(patch => patch == GuardMethod)) _harmony.Unpatch(original, GuardMethod);
            }
        }

        private static IEnumerable<MethodInfo> OurPatches(MethodBase original)
        {
            // Null for a method that has no patches.
            var info = Harmony.GetPatchInfo(original);
            return info == null
                ? Array.Empty<MethodInfo>()
                : info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers)
                    .Where(patch => patch.owner == _harmony.Id).Select(patch => patch.PatchMethod);
        }

        // Every method this mod patched gets the guard as a finalizer.
        private static void AddGuards()
        {
            // A snapshot, since adding the finalizer changes the patched set.
            foreach (var method in _harmony.GetPatchedMethods().ToList())
            {
                try { _harmony.Patch(method, finalizer: new HarmonyMethod(GuardMethod)); }
                catch (Exception e)
                {
                    _log.LogWarning("Couldn't guard " + method.DeclaringType?.Name + "." + method.Name
                                    + " (" + Describe(e) + "); a game update that breaks it will show up as errors instead.");
                }
            }
        }

        // A missing member or type thrown through a patched method turns off
        // the feature it came from (or the mod, for a needed patch) and is
        // swallowed; anything else is passed on.
        private static Exception Guard(Exception __exception, MethodBase __originalMethod)
        {
            // Once the mod is off, exceptions pass through unchanged, even while a queued
            // UnpatchAll hasn't run yet.
            if (!ModEnabled) return __exception;
            // A missing member often arrives wrapped, e.g. in a TargetInvocationException.
            // MissingMethodException and MissingFieldException both derive from
            // MissingMemberException.
            var actual = Innermost(__exception);
            if (!(actual is MissingMemberException || actual is TypeLoadException)) return __exception;

            var owners = FindOwners(__exception, __originalMethod, out var core);
            // Returning null from a Harmony finalizer swallows the exception.
            if (core) { TurnModOff(Describe(__exception)); return null; }
            // No feature to blame: the failure is passed on as it is.
            if (owners.Count == 0) return __exception;

            foreach (var name in owners)
            {
                // The feature is already off and its unpatching is already queued.
                if (!Off.Add(name)) continue;
                _log.LogError("Feature \"" + name + "\" is off: " + Describe(__exception)
                              + ". The game may have changed; the rest of the mod still works.");
                // Unpatched later, not from inside a patch that is still running.
                var types = Features[name];
                ThreadingHelper.Instance.StartSyncInvoke(() => Unpatch(types));
            }
            return null;
        }

        // The feature of the first patch type of ours in the exception's stack
        // trace; core is set when that type is one of the needed ones.
        private static HashSet<string> FindOwners(Exception exception, MethodBase original, out bool core)
        {
            var owners = new HashSet<string>();
            core = false;

            var seen = false;
            // Frames run outward from the throw. GetFrames can return null.
            foreach (var frame in new StackTrace(exception, false).GetFrames() ?? Array.Empty<StackFrame>())
            {
                var declaring = Outermost(frame.GetMethod()?.DeclaringType);
                if (declaring == null || declaring.Assembly != OurAssembly) continue;

                seen = true;
                // A mod helper that isn't a patch type is skipped; the search goes on outward.
                if (!Owners.TryGetValue(declaring, out var name)) continue;
                core = name == null;
                if (!core) owners.Add(name);
                return owners;
            }
            // No frame of the mod: the failure came from the game itself, so nothing of ours is
            // blamed.
            if (!seen) return owners;

            // Frames of the mod, but none of a patch type: every patch of ours
            // on the original method is blamed.
            foreach (var patch in OurPatches(original))
            {
                if (patch == GuardMethod) continue;
                if (!Owners.TryGetValue(Outermost(patch.DeclaringType), out var name)) continue;
                // Any needed patch on the method makes this a fault of the whole mod.
                if (name == null) core = true;
                else owners.Add(name);
            }
            return owners;
        }

        // A mod off is a mod fully off — flag and patches alike. While the mod
        // was on, a patch may still be running, so the unpatching happens
        // after it returns.
        private static void TurnModOff(string reason)
        {
            var wasOn = ModEnabled;
            // Cleared before anything else, so IsOn and Guard react at once even though the
            // patches go later.
            ModEnabled = false;
            _log.LogError("The mod is off: " + reason + ". The game may have changed; wait for an update of this mod.");
            if (wasOn) ThreadingHelper.Instance.StartSyncInvoke(() => _harmony.UnpatchAll(_harmony.Id));
            else _harmony.UnpatchAll(_harmony.Id);
        }

        private static Type Outermost(Type type)
        {
            // For A.B.C this gives A. Null stays null.
            for (; type?.DeclaringType != null; type = type.DeclaringType) { }
            return type;
        }

        private static Exception Innermost(Exception exception)
        {
            while (exception?.InnerException != null) exception = exception.InnerException;
            return exception;
        }

        // Only the type and the first line of the message are needed.
        private static string Describe(Exception exception)
        {
            exception = Innermost(exception);
            // Trim also drops the '\r' of a CRLF message.
            var message = exception.Message.Split('\n')[0].Trim();
            return exception.GetType().Name + ": " + message;
        }
    }
}
