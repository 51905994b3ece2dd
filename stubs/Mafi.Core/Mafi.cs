// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Mafi
{
    /// <summary>A UI length in pixels, or Auto.</summary>
    public readonly struct Px
    {
        public static readonly Px Auto = new Px(0f, true);

        public readonly float Value;
        public readonly bool IsAuto;

        public Px(float value) : this(value, false) { }

        private Px(float value, bool isAuto)
        {
            Value = value;
            IsAuto = isAuto;
        }

        public override string ToString()
        {
            return IsAuto ? "auto" : Value + "px";
        }
    }

    public static class PxExtensions
    {
        public static Px px(this int value)
        {
            return new Px(value);
        }

        /// <summary>Typographic points: 1pt = 4/3 px.</summary>
        public static Px pt(this int value)
        {
            return new Px(value * 4f / 3f);
        }
    }

    /// <summary>A value that may be missing. A null value is None.</summary>
    public readonly struct Option<T>
    {
        public static readonly Option<T> None = default;

        private readonly T m_value;

        public bool HasValue { get; }

        public T Value
        {
            get
            {
                if (!HasValue) throw new InvalidOperationException("Option has no value.");
                return m_value;
            }
        }

        private Option(T value)
        {
            m_value = value;
            HasValue = value != null;
        }

        public static Option<T> Create(T value)
        {
            return new Option<T>(value);
        }

        public static implicit operator Option<T>(T value)
        {
            return new Option<T>(value);
        }

        public override string ToString()
        {
            return HasValue ? "Some(" + m_value + ")" : "None";
        }
    }

    /// <summary>A percentage, kept as a 0..1 fraction.</summary>
    public readonly struct Percent
    {
        private readonly float m_fraction;

        private Percent(float fraction)
        {
            m_fraction = fraction;
        }

        public static Percent FromFloat(float fraction)
        {
            return new Percent(fraction);
        }

        public float ToFloat()
        {
            return m_fraction;
        }

        public override string ToString()
        {
            return Math.Round(m_fraction * 100f, 2) + "%";
        }
    }

    public readonly struct ColorRgba
    {
        public static readonly ColorRgba White = new ColorRgba(255, 255, 255);
        public static readonly ColorRgba Yellow = new ColorRgba(255, 255, 0);

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public ColorRgba(int r, int g, int b) : this(r, g, b, 255) { }

        public ColorRgba(int r, int g, int b, int a)
        {
            R = (byte)Math.Clamp(r, 0, 255);
            G = (byte)Math.Clamp(g, 0, 255);
            B = (byte)Math.Clamp(b, 0, 255);
            A = (byte)Math.Clamp(a, 0, 255);
        }

        /// <summary>Channels as 0..1 fractions.</summary>
        public ColorRgba(float r, float g, float b, float a)
            : this((int)MathF.Round(r * 255f), (int)MathF.Round(g * 255f), (int)MathF.Round(b * 255f), (int)MathF.Round(a * 255f)) { }

        public override string ToString()
        {
            return "RGBA(" + R + ", " + G + ", " + B + ", " + A + ")";
        }
    }

    public readonly struct Tile2i : IEquatable<Tile2i>
    {
        public readonly int X;
        public readonly int Y;

        public Tile2i(int x, int y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(Tile2i other) { return X == other.X && Y == other.Y; }
        public override bool Equals(object obj) { return obj is Tile2i t && Equals(t); }
        public override int GetHashCode() { return HashCode.Combine(X, Y); }
        public static bool operator ==(Tile2i a, Tile2i b) { return a.Equals(b); }
        public static bool operator !=(Tile2i a, Tile2i b) { return !a.Equals(b); }

        public override string ToString()
        {
            return X + "," + Y;
        }
    }

    public readonly struct Tile2f
    {
        public readonly float X;
        public readonly float Y;

        public Tile2f(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>The nearest whole tile.</summary>
        public Tile2i Tile2i => new Tile2i((int)MathF.Floor(X + 0.5f), (int)MathF.Floor(Y + 0.5f));

        public override string ToString()
        {
            return X + "," + Y;
        }
    }

    /// <summary>The game's fixed-point number (16 fraction bits).</summary>
    public readonly struct Fix32
    {
        private readonly int m_raw;

        private Fix32(int raw)
        {
            m_raw = raw;
        }

        public static Fix32 FromFloat(float value)
        {
            return new Fix32((int)MathF.Round(value * 65536f));
        }

        public float ToFloat()
        {
            return m_raw / 65536f;
        }

        public override string ToString()
        {
            return ToFloat().ToString();
        }
    }

    /// <summary>A height measured in tiles.</summary>
    public readonly struct HeightTilesF
    {
        public readonly Fix32 Value;

        public HeightTilesF(Fix32 value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public readonly struct VersionSlim
    {
        public readonly int Major;
        public readonly int Minor;
        public readonly int Patch;

        public VersionSlim(int major, int minor, int patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }

        public override string ToString()
        {
            return Major + "." + Minor + "." + Patch;
        }
    }

    public static class GameVersion
    {
        /// <summary>The running game's version; the host may set it.</summary>
        public static VersionSlim Version { get; set; } = new VersionSlim(0, 8, 5);
    }

    /// <summary>The game log: keeps every line and raises MessageLogged for it.</summary>
    public static class Log
    {
        public static readonly List<string> Messages = new List<string>();

        public static event Action<string> MessageLogged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(string message)
        {
            append("[Info] " + message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warning(string message)
        {
            append("[Warning] " + message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(string message)
        {
            append("[Error] " + message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Exception(System.Exception e, string message)
        {
            append("[Error] " + message + ": " + e.GetType().Name + ": " + e.Message);
        }

        private static void append(string line)
        {
            Messages.Add(line);
            MessageLogged?.Invoke(line);
        }
    }

    /// <summary>
    /// Holds the game's services. An instance is registered under its own type, every base type
    /// and every interface; Instantiate builds a class from its resolved constructor parameters.
    /// </summary>
    public class DependencyResolver
    {
        private readonly Dictionary<Type, object> m_instances = new Dictionary<Type, object>();

        public DependencyResolver()
        {
            m_instances[typeof(DependencyResolver)] = this;
        }

        public void RegisterInstance(object instance)
        {
            for (Type t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
                m_instances[t] = instance;
            foreach (Type i in instance.GetType().GetInterfaces())
                m_instances[i] = instance;
        }

        public T Resolve<T>()
        {
            return (T)resolve(typeof(T));
        }

        public Option<object> TryResolve(Type type)
        {
            return m_instances.TryGetValue(type, out object instance) ? Option<object>.Create(instance) : Option<object>.None;
        }

        public T Instantiate<T>()
        {
            return (T)Instantiate(typeof(T));
        }

        public object Instantiate(Type type)
        {
            ConstructorInfo ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null) throw new InvalidOperationException("No public constructor on " + type.FullName + ".");
            object[] args = ctor.GetParameters().Select(p => resolve(p.ParameterType)).ToArray();
            object instance;
            try
            {
                instance = ctor.Invoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            RegisterInstance(instance);
            return instance;
        }

        private object resolve(Type type)
        {
            if (m_instances.TryGetValue(type, out object instance)) return instance;
            throw new InvalidOperationException("Dependency not registered: " + type.FullName + ".");
        }
    }
}
