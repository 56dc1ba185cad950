// Stand-in for the game's hook assembly (On, IL), with no runtime detour: each hooked game method calls
// its endpoint here, which runs the hooks, the newest outermost, around the game's own body.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using Dodge = EntityStates.Commando.DodgeState;
using EmitOpCode = System.Reflection.Emit.OpCode;
using FruitSeed = EntityStates.Treebot.TreebotFireFruitSeed;
using Leap = EntityStates.Croco.ChainableLeap;
using Detonation = EntityStates.Engi.Mine.Detonate;
using Pylon = EntityStates.Loader.ThrowPylon;

namespace On
{
    /// <summary>
    /// HookGen gives each hooked method its own nested orig_ and hook_ delegate types; this stub
    /// shares these two among the state hooks.
    /// </summary>
    public delegate void orig_Method<T>(T self);
    public delegate void hook_Method<T>(orig_Method<T> orig, T self);

    // A state's OnEnter endpoint; Run chains the hooks.
    public class StateHooks<T>
    {
        public static event hook_Method<T> OnEnter;

        internal static void Call(T self, orig_Method<T> body) => Run(OnEnter, self, body);

        internal static void Run(hook_Method<T> hooks, T self, orig_Method<T> body)
        {
            foreach (hook_Method<T> hook in hooks?.GetInvocationList() ?? new Delegate[0])
            {
                orig_Method<T> next = body;
                body = state => hook(next, state);
            }
            body(self);
        }
    }
}

namespace On.RoR2.Skills
{
    public static class SkillCatalog
    {
        public delegate void orig_Init();
        public delegate void hook_Init(orig_Init orig);

        public static event hook_Init Init;

        internal static void Call(orig_Init body)
        {
            foreach (hook_Init hook in Init?.GetInvocationList() ?? new Delegate[0])
            {
                orig_Init next = body;
                body = () => hook(next);
            }
            body();
        }
    }
}

namespace On.EntityStates.Commando
{
    public class DodgeState : StateHooks<Dodge>
    {
    }
}

namespace On.EntityStates.Croco
{
    public static class ChainableLeap
    {
        public static event hook_Method<Leap> DoImpactAuthority;

        internal static void Call(Leap self, orig_Method<Leap> body) => StateHooks<Leap>.Run(DoImpactAuthority, self, body);
    }
}

namespace On.EntityStates.Loader
{
    public class ThrowPylon : StateHooks<Pylon>
    {
    }
}

namespace On.EntityStates.Treebot
{
    public class TreebotFireFruitSeed : StateHooks<FruitSeed>
    {
    }
}

namespace IL.EntityStates.Engi.Mine
{
    public static class Detonate
    {
        private static readonly MethodInfo explode = typeof(Detonation).GetMethod("Explode");
        private static readonly Dictionary<short, EmitOpCode> opCodes = typeof(System.Reflection.Emit.OpCodes).GetFields().Select(field => (EmitOpCode)field.GetValue(null)).ToDictionary(op => op.Value);
        public static event ILContext.Manipulator Explode;

        internal static void Call(Detonation self)
        {
            if (Explode == null)
            {
                self.Explode();
            }
            else
            {
                // Each call reads, edits and emits Explode again. MonoMod applies an IL hook once,
                // when it is added, and keeps that edited method.
                Patch(Explode).Invoke(null, new object[] { self });
            }
        }

        // Reads Explode from this assembly's file with Cecil, edits it and emits it.
        private static DynamicMethod Patch(ILContext.Manipulator manipulator)
        {
            Module module = explode.Module;
            using (ModuleDefinition definition = ModuleDefinition.ReadModule(module.Assembly.Location))
            {
                MethodDefinition method = (MethodDefinition)definition.LookupToken(explode.MetadataToken);
                manipulator(new ILContext(method));
                var dynamicMethod = new DynamicMethod(explode.Name, typeof(void), new[] { explode.DeclaringType }, explode.DeclaringType, true);
                ILGenerator il = dynamicMethod.GetILGenerator();
                LocalBuilder[] locals = explode.GetMethodBody().LocalVariables.Select(local => il.DeclareLocal(local.LocalType)).ToArray();
                foreach (Instruction instruction in method.Body.Instructions)
                {
                    // Locals and fields map to the generator's; other operands go to the Emit that takes them.
                    object operand = instruction.Operand is VariableDefinition local ? locals[local.Index]
                        : instruction.Operand is FieldReference field ? module.ResolveField(field.MetadataToken.ToInt32()) : instruction.Operand;
                    object[] args = operand == null ? new object[] { opCodes[instruction.OpCode.Value] } : new[] { opCodes[instruction.OpCode.Value], operand };
                    typeof(ILGenerator).GetMethod("Emit", args.Select(arg => arg.GetType()).ToArray()).Invoke(il, args);
                }
                return dynamicMethod;
            }
        }
    }
}
