// Stand-in for Unity's maths types: Vector2, Vector3, Quaternion, Color, Mathf and Random, with
// Unity's left-handed, y-up conventions (Euler angles applied z, then x, then y).
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float pX, float pY)
        {
            x = pX;
            y = pY;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public Vector2 normalized => magnitude > 1E-05f ? this / magnitude : zero;

        public static Vector2 operator *(Vector2 pV, float pS) => new Vector2(pV.x * pS, pV.y * pS);
        public static Vector2 operator /(Vector2 pV, float pS) => new Vector2(pV.x / pS, pV.y / pS);
        public static Vector2 operator +(Vector2 pA, Vector2 pB) => new Vector2(pA.x + pB.x, pA.y + pB.y);
        public static bool operator ==(Vector2 pA, Vector2 pB) => (pA.x - pB.x) * (pA.x - pB.x) + (pA.y - pB.y) * (pA.y - pB.y) < 1E-10f;
        public static bool operator !=(Vector2 pA, Vector2 pB) => !(pA == pB);
        public static implicit operator Vector2(Vector3 pV) => new Vector2(pV.x, pV.y);
        public static implicit operator Vector3(Vector2 pV) => new Vector3(pV.x, pV.y, 0);

        public override bool Equals(object pOther) => pOther is Vector2 vOther && this == vOther;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() << 2;
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float pX, float pY, float pZ)
        {
            x = pX;
            y = pY;
            z = pZ;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized => magnitude > 1E-05f ? this / magnitude : zero;

        public void Normalize() => this = normalized;

        public static float Dot(Vector3 pA, Vector3 pB) => pA.x * pB.x + pA.y * pB.y + pA.z * pB.z;

        public static Vector3 Cross(Vector3 pA, Vector3 pB) =>
            new Vector3(pA.y * pB.z - pA.z * pB.y, pA.z * pB.x - pA.x * pB.z, pA.x * pB.y - pA.y * pB.x);

        public static Vector3 Scale(Vector3 pA, Vector3 pB) => new Vector3(pA.x * pB.x, pA.y * pB.y, pA.z * pB.z);

        public static float Distance(Vector3 pA, Vector3 pB) => (pA - pB).magnitude;

        public static Vector3 Lerp(Vector3 pA, Vector3 pB, float pT) => pA + (pB - pA) * Mathf.Clamp01(pT);

        public static Vector3 MoveTowards(Vector3 pCurrent, Vector3 pTarget, float pMaxDistanceDelta)
        {
            Vector3 vDelta = pTarget - pCurrent;
            float vDistance = vDelta.magnitude;
            if (vDistance <= pMaxDistanceDelta || vDistance == 0f) return pTarget;
            return pCurrent + vDelta / vDistance * pMaxDistanceDelta;
        }

        /// <summary>The unsigned angle in degrees.</summary>
        public static float Angle(Vector3 pFrom, Vector3 pTo)
        {
            float vDenominator = (float)Math.Sqrt(Dot(pFrom, pFrom) * Dot(pTo, pTo));
            if (vDenominator < 1E-15f) return 0f;
            return (float)Math.Acos(Mathf.Clamp(Dot(pFrom, pTo) / vDenominator, -1f, 1f)) * Mathf.Rad2Deg;
        }

        public static Vector3 operator +(Vector3 pA, Vector3 pB) => new Vector3(pA.x + pB.x, pA.y + pB.y, pA.z + pB.z);
        public static Vector3 operator -(Vector3 pA, Vector3 pB) => new Vector3(pA.x - pB.x, pA.y - pB.y, pA.z - pB.z);
        public static Vector3 operator -(Vector3 pV) => new Vector3(-pV.x, -pV.y, -pV.z);
        public static Vector3 operator *(Vector3 pV, float pS) => new Vector3(pV.x * pS, pV.y * pS, pV.z * pS);
        public static Vector3 operator *(float pS, Vector3 pV) => pV * pS;
        public static Vector3 operator /(Vector3 pV, float pS) => new Vector3(pV.x / pS, pV.y / pS, pV.z / pS);
        public static bool operator ==(Vector3 pA, Vector3 pB) => (pA - pB).magnitude < 1E-05f;
        public static bool operator !=(Vector3 pA, Vector3 pB) => !(pA == pB);

        public override bool Equals(object pOther) => pOther is Vector3 vOther && this == vOther;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2;
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float pX, float pY, float pZ, float pW)
        {
            x = pX;
            y = pY;
            z = pZ;
            w = pW;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion pA, Quaternion pB) => new Quaternion(
            pA.w * pB.x + pA.x * pB.w + pA.y * pB.z - pA.z * pB.y,
            pA.w * pB.y + pA.y * pB.w + pA.z * pB.x - pA.x * pB.z,
            pA.w * pB.z + pA.z * pB.w + pA.x * pB.y - pA.y * pB.x,
            pA.w * pB.w - pA.x * pB.x - pA.y * pB.y - pA.z * pB.z);

        public static Vector3 operator *(Quaternion pQ, Vector3 pV)
        {
            Vector3 vAxis = new Vector3(pQ.x, pQ.y, pQ.z);
            Vector3 vT = Vector3.Cross(vAxis, pV) * 2f;
            return pV + vT * pQ.w + Vector3.Cross(vAxis, vT);
        }

        public static float Dot(Quaternion pA, Quaternion pB) => pA.x * pB.x + pA.y * pB.y + pA.z * pB.z + pA.w * pB.w;

        public static Quaternion Inverse(Quaternion pQ) => new Quaternion(-pQ.x, -pQ.y, -pQ.z, pQ.w);

        private Quaternion Normalized()
        {
            float vLength = (float)Math.Sqrt(Dot(this, this));
            return vLength < 1E-06f ? identity : new Quaternion(x / vLength, y / vLength, z / vLength, w / vLength);
        }

        public static Quaternion AngleAxis(float pAngle, Vector3 pAxis)
        {
            Vector3 vAxis = pAxis.normalized;
            float vHalf = pAngle * Mathf.Deg2Rad * 0.5f;
            float vSin = (float)Math.Sin(vHalf);
            return new Quaternion(vAxis.x * vSin, vAxis.y * vSin, vAxis.z * vSin, (float)Math.Cos(vHalf));
        }

        public static Quaternion Euler(float pX, float pY, float pZ) =>
            AngleAxis(pY, Vector3.up) * AngleAxis(pX, Vector3.right) * AngleAxis(pZ, Vector3.forward);

        public static Quaternion Euler(Vector3 pEuler) => Euler(pEuler.x, pEuler.y, pEuler.z);

        public Vector3 eulerAngles
        {
            get
            {
                Quaternion q = Normalized();
                // Rows of the rotation matrix that the z-x-y order needs.
                float vSinX = Mathf.Clamp(2f * (q.w * q.x - q.y * q.z), -1f, 1f);
                float vX = (float)Math.Asin(vSinX);
                float vY, vZ;
                if (Math.Abs(vSinX) < 0.9999f)
                {
                    vY = (float)Math.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
                    vZ = (float)Math.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
                }
                else
                {
                    vY = (float)Math.Atan2(-2f * (q.x * q.z - q.w * q.y), 1f - 2f * (q.y * q.y + q.z * q.z));
                    vZ = 0f;
                }
                return new Vector3(Wrap(vX * Mathf.Rad2Deg), Wrap(vY * Mathf.Rad2Deg), Wrap(vZ * Mathf.Rad2Deg));
            }
            set => this = Euler(value);
        }

        private static float Wrap(float pAngle) => pAngle < 0f ? pAngle + 360f : pAngle >= 360f ? pAngle - 360f : pAngle;

        public static Quaternion LookRotation(Vector3 pForward) => LookRotation(pForward, Vector3.up);

        public static Quaternion LookRotation(Vector3 pForward, Vector3 pUp)
        {
            Vector3 vZ = pForward.normalized;
            if (vZ == Vector3.zero) return identity;
            Vector3 vX = Vector3.Cross(pUp, vZ).normalized;
            // Looking along the up vector: any right angle will do.
            if (vX == Vector3.zero) vX = Vector3.Cross(Mathf.Abs(vZ.x) < 0.9f ? Vector3.right : Vector3.forward, vZ).normalized;
            Vector3 vY = Vector3.Cross(vZ, vX);
            return FromBasis(vX, vY, vZ);
        }

        private static Quaternion FromBasis(Vector3 pX, Vector3 pY, Vector3 pZ)
        {
            float vTrace = pX.x + pY.y + pZ.z;
            if (vTrace > 0f)
            {
                float vS = (float)Math.Sqrt(vTrace + 1f) * 2f;
                return new Quaternion((pY.z - pZ.y) / vS, (pZ.x - pX.z) / vS, (pX.y - pY.x) / vS, 0.25f * vS).Normalized();
            }
            if (pX.x > pY.y && pX.x > pZ.z)
            {
                float vS = (float)Math.Sqrt(1f + pX.x - pY.y - pZ.z) * 2f;
                return new Quaternion(0.25f * vS, (pY.x + pX.y) / vS, (pZ.x + pX.z) / vS, (pY.z - pZ.y) / vS).Normalized();
            }
            if (pY.y > pZ.z)
            {
                float vS = (float)Math.Sqrt(1f + pY.y - pX.x - pZ.z) * 2f;
                return new Quaternion((pY.x + pX.y) / vS, 0.25f * vS, (pZ.y + pY.z) / vS, (pZ.x - pX.z) / vS).Normalized();
            }
            float vSz = (float)Math.Sqrt(1f + pZ.z - pX.x - pY.y) * 2f;
            return new Quaternion((pZ.x + pX.z) / vSz, (pZ.y + pY.z) / vSz, 0.25f * vSz, (pX.y - pY.x) / vSz).Normalized();
        }

        public static Quaternion FromToRotation(Vector3 pFrom, Vector3 pTo)
        {
            Vector3 vAxis = Vector3.Cross(pFrom, pTo);
            float vAngle = Vector3.Angle(pFrom, pTo);
            if (vAxis.magnitude < 1E-06f)
            {
                if (vAngle < 90f) return identity;
                vAxis = Vector3.Cross(Mathf.Abs(pFrom.x) < 0.9f ? Vector3.right : Vector3.up, pFrom);
            }
            return AngleAxis(vAngle, vAxis);
        }

        /// <summary>Normalized linear blend along the shorter way, as Unity's Lerp.</summary>
        public static Quaternion Lerp(Quaternion pA, Quaternion pB, float pT)
        {
            float vT = Mathf.Clamp01(pT);
            float vSign = Dot(pA, pB) < 0f ? -1f : 1f;
            return new Quaternion(
                pA.x + (pB.x * vSign - pA.x) * vT,
                pA.y + (pB.y * vSign - pA.y) * vT,
                pA.z + (pB.z * vSign - pA.z) * vT,
                pA.w + (pB.w * vSign - pA.w) * vT).Normalized();
        }

        public static float Angle(Quaternion pA, Quaternion pB)
        {
            float vDot = Mathf.Min(Mathf.Abs(Dot(pA.Normalized(), pB.Normalized())), 1f);
            return vDot > 0.999999f ? 0f : (float)Math.Acos(vDot) * 2f * Mathf.Rad2Deg;
        }

        public static bool operator ==(Quaternion pA, Quaternion pB) => Dot(pA, pB) > 0.999999f;
        public static bool operator !=(Quaternion pA, Quaternion pB) => !(pA == pB);

        public override bool Equals(object pOther) => pOther is Quaternion vOther && this == vOther;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2 ^ w.GetHashCode() >> 1;
        public override string ToString() => $"({x:F5}, {y:F5}, {z:F5}, {w:F5})";
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float pR, float pG, float pB, float pA = 1f)
        {
            r = pR;
            g = pG;
            b = pB;
            a = pA;
        }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f, 1);
        public static Color clear => new Color(0, 0, 0, 0);

        public static Color Lerp(Color pA, Color pB, float pT)
        {
            float vT = Mathf.Clamp01(pT);
            return new Color(pA.r + (pB.r - pA.r) * vT, pA.g + (pB.g - pA.g) * vT, pA.b + (pB.b - pA.b) * vT, pA.a + (pB.a - pA.a) * vT);
        }

        public static bool operator ==(Color pA, Color pB) =>
            Mathf.Abs(pA.r - pB.r) < 1E-05f && Mathf.Abs(pA.g - pB.g) < 1E-05f && Mathf.Abs(pA.b - pB.b) < 1E-05f && Mathf.Abs(pA.a - pB.a) < 1E-05f;
        public static bool operator !=(Color pA, Color pB) => !(pA == pB);

        public override bool Equals(object pOther) => pOther is Color vOther && this == vOther;
        public override int GetHashCode() => r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1;
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Lerp(float pA, float pB, float pT) => pA + (pB - pA) * Clamp01(pT);
        public static float Clamp(float pValue, float pMin, float pMax) => pValue < pMin ? pMin : pValue > pMax ? pMax : pValue;
        public static int Clamp(int pValue, int pMin, int pMax) => pValue < pMin ? pMin : pValue > pMax ? pMax : pValue;
        public static float Clamp01(float pValue) => Clamp(pValue, 0f, 1f);
        public static float Abs(float pValue) => Math.Abs(pValue);
        public static float Min(float pA, float pB) => pA < pB ? pA : pB;
        public static float Max(float pA, float pB) => pA > pB ? pA : pB;
        public static float Sin(float pValue) => (float)Math.Sin(pValue);
        /// <summary>1 for zero too, as Unity's.</summary>
        public static float Sign(float pValue) => pValue >= 0f ? 1f : -1f;
        public static int FloorToInt(float pValue) => (int)Math.Floor(pValue);
        /// <summary>Halves round to even, as Unity's.</summary>
        public static int RoundToInt(float pValue) => (int)Math.Round(pValue);
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int pSeed) => _random = new System.Random(pSeed);

        /// <summary>
        /// The maximum is never returned here, because NextDouble stays below 1. Unity's float
        /// Range includes its maximum.
        /// </summary>
        public static float Range(float pMin, float pMax) => pMin + (float)_random.NextDouble() * (pMax - pMin);

        /// <summary>The maximum is excluded for whole numbers, as in Unity.</summary>
        public static int Range(int pMin, int pMax) => pMax <= pMin ? pMin : _random.Next(pMin, pMax);
    }
}
