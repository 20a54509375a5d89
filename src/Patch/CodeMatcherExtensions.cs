/*
 * Extends Harmony's CodeMatcher with chainable helpers that hand back the current position, a new
 * label, the current operand or nearby instructions through out parameters and then return the
 * same matcher, so a transpiler can capture values without breaking its chain. Two predicates on
 * CodeInstruction test call and callvirt instructions by their target method.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace FireSpreads;

public static class CodeMatcherExtensions
{
    // General purpose convenience methods to make addressing distance instructions a bit easier

    public static CodeMatcher GetPosition(this CodeMatcher codeMatcher, out int position)
    {
        position = codeMatcher.Pos;
        return codeMatcher;
    }

    public static CodeMatcher AddLabel(this CodeMatcher codeMatcher, out Label label)
    {
        return codeMatcher.CreateLabel(out label);
    }

    public static CodeMatcher GetOperand(this CodeMatcher codeMatcher, out object operand)
    {
        operand = codeMatcher.Operand;
        return codeMatcher;
    }

    /// <summary>
    /// Matches only call or callvirt instructions whose operand is a MethodInfo. The type test uses
    /// the declaring type's simple Name, so same-named types in different namespaces all match.
    /// </summary>
    public static bool IsCall(this CodeInstruction i, string declaringType, string name)
    {
        if (i.opcode == OpCodes.Callvirt || i.opcode == OpCodes.Call)
        {
            MethodInfo? method = i.operand as MethodInfo;
            if (method != null)
            {
                if (method.DeclaringType?.Name == declaringType)
                {
                    return method.Name == name;
                }
            }
        }

        return false;
    }
    
    public static bool CallReturns(this CodeInstruction i, Type returnType)
    {
        if (i.opcode == OpCodes.Callvirt || i.opcode == OpCodes.Call)
        {
            MethodInfo? method = i.operand as MethodInfo;
            if (method != null)
            {
                // This is exact type equality, so a method returning a subclass of returnType does
                // not match.
                return method.ReturnType == returnType;
            }
        }

        return false;
    }
    
    // Provide instruction at offset
    public static CodeMatcher SaveInstruction(this CodeMatcher matcher, int offset, out CodeInstruction instruction)
    {
        instruction = matcher.InstructionAt(offset);
        return matcher;
    }

    // Provide list of instructions before, but not including the offset relative to Pos
    public static CodeMatcher SaveInstructions(this CodeMatcher matcher, int offset, out List<CodeInstruction> instructions)
    {
        // Both offsets are inclusive and relative to Pos, so offset 3 yields the instructions at
        // Pos, Pos+1 and Pos+2.
        instructions = matcher.InstructionsWithOffsets(0, offset-1);
        return matcher;
    }
}
