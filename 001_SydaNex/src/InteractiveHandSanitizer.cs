/*
 * Behaves exactly as InteractiveSink, kept as its own type.
 */
using EvleNor;
using UnityEngine;

namespace SydaNex
{
    public class InteractiveHandSanitizer : InteractiveSink
    {
    }
}
