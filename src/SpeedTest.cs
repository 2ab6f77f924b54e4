/*
 * Times how long Unity's Vector3 and Matrix4x4 and the Vec3, Matrix3x3 and Matrix3 types take to
 * create, add, multiply and convert a million values, and logs each time in milliseconds. Update
 * calls the timing helpers in a fixed sequence. Each helper resets and restarts the shared
 * Stopwatch SW and stops it when done, so Update logs SW.ElapsedMilliseconds right after the
 * helper whose time it reports. Creation helpers time the array allocation together with the fill.
 * Operator helpers build their inputs first and time only the loop.
 */
using UnityEngine;
using System.Diagnostics;
using Skiing;
using Achievements;
using App.Core;

[ObfuscatorSkipMonoBehaviour]
public class SpeedTest : MonoBehaviour
{
    /// <summary>
    /// Element count of every array. A Matrix4x4 holds 16 floats, so one such array takes about 64
    /// MB, and several tests hold two or three arrays at once.
    /// </summary>
    const int SL = 1000000;

    /// <summary>
    /// Shared by all helpers; after each helper it holds only that helper's measurement.
    /// </summary>
    Stopwatch SW = new Stopwatch();

    /// <summary>
    /// Nothing to set up; all work happens in Update.
    /// </summary>
    public void Start()
    {
    }

    /// <summary>
    /// Unity calls this every frame, so the whole suite runs again each frame and allocates and
    /// fills around thirty million-element arrays.
    /// </summary>
    public void Update()
    {
        // Vector3
        ResetStart01();
        Global.LogMessage("Vector3 (new):\t" + SW.ElapsedMilliseconds + " ms");
        ResetStart02();
        Global.LogMessage("Vector3 (zero):\t" + SW.ElapsedMilliseconds + " ms");

        // DVector3
        ResetStart03();
        // The DVector3 labels report Vec3 timings.
        Global.LogMessage("DVector3 (new):\t" + SW.ElapsedMilliseconds + " ms");
        ResetStart04();
        Global.LogMessage("DVector3 (zero):\t" + SW.ElapsedMilliseconds + " ms");

        // Matrix4x4
        ResetStart10();
        ResetStart06();
        Global.LogMessage("Matrix4x4 (new):\t" + SW.ElapsedMilliseconds + " ms");
        ResetStart05();
        Global.LogMessage("Matrix4x4 (Identity):\t" + SW.ElapsedMilliseconds + " ms");

        // DMatrix3
        ResetStart10();
        // The DMatrix3 labels in this and the following sections report Matrix3x3 timings.
        Global.LogMessage("DMatrix3 (new):\t" + SW.ElapsedMilliseconds + " ms");
        ResetStart16();
        Global.LogMessage("DMatrix3 (Identity):\t" + SW.ElapsedMilliseconds + " ms");

        // DDMatrix3
        ResetStart14();
        // The DDMatrix3 labels report Matrix3 timings.
        Global.LogMessage("DDMatrix3 (new):\t" + SW.ElapsedMilliseconds + " ms");
        ResetStart22();
        Global.LogMessage("DDMatrix3 (Identity):\t" + SW.ElapsedMilliseconds + " ms");

        // Operator tests
        {
            // Vector3 adding
            ResetStart07();
            // add uses the + operator; add2 in the sections below uses a static method with ref
            // and out arguments instead.
            Global.LogMessage("Vector3 (add):\t" + SW.ElapsedMilliseconds + " ms");

            // DVector3 adding
            ResetStart11();
            Global.LogMessage("DVector3 (add):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart09();
            Global.LogMessage("DVector3 (add2):\t" + SW.ElapsedMilliseconds + " ms");

            // DMatrix3 adding
            ResetStart15();
            Global.LogMessage("DMatrix3 (add):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart17();
            Global.LogMessage("DMatrix3 (add2):\t" + SW.ElapsedMilliseconds + " ms");

            // DDMatrix3 adding
            ResetStart23();
            Global.LogMessage("DDMatrix3 (add):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart25();
            Global.LogMessage("DDMatrix3 (add2):\t" + SW.ElapsedMilliseconds + " ms");


            // Matrix4x4 multiplying
            ResetStart08();
            // mull times matrix products and mullV matrix-vector products; the Matrix4x4 cases run
            // on all-zero matrices.
            Global.LogMessage("Matrix4x4 (mull):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart30();
            Global.LogMessage("Matrix4x4 (mullV):\t" + SW.ElapsedMilliseconds + " ms");

            // DMatrix3 multiplying
            ResetStart12();
            // mull2 and mullV2 time the ref and out method forms of the same products.
            Global.LogMessage("DMatrix3 (mull):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart21();
            Global.LogMessage("DMatrix3 (mull2):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart29();
            Global.LogMessage("DMatrix3 (mullV):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart27();
            Global.LogMessage("DMatrix3 (mullV2):\t" + SW.ElapsedMilliseconds + " ms");

            // DDMatrix3 multiplying
            ResetStart18();
            Global.LogMessage("DDMatrix3 (mull):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart19();
            Global.LogMessage("DDMatrix3 (mull2):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart20();
            Global.LogMessage("DDMatrix3 (mullV):\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart24();
            Global.LogMessage("DDMatrix3 (mullV2):\t" + SW.ElapsedMilliseconds + " ms");

            // Vector3 to DVector3 conversion
            ResetStart26();
            // _1 times building a new Vec3 from a Vector3; _2 times Assign writing into an
            // existing Vec3.
            Global.LogMessage("Vector3ToDVector3_1:\t" + SW.ElapsedMilliseconds + " ms");
            ResetStart28();
            Global.LogMessage("Vector3ToDVector3_2:\t" + SW.ElapsedMilliseconds + " ms");
        }
    }

    /// <summary>
    /// Times Matrix3 + by adding each element to the last one. Only the final sum is kept in
    /// dm_add, which is written after SW stops and so outside the measured time.
    /// </summary>
    void ResetStart23()
    {
        Matrix3[] d23 = new Matrix3[SL];
        for (int i = 0; i < d23.Length; i++)
            d23[i] = new Matrix3(Random.value, Random.value, Random.value);
        Matrix3 dm_add = new Matrix3();
        SW.Reset(); SW.Start();
        for (int i = 0; i < d23.Length; i++)
            dm_add = d23[i] + d23[d23.Length - 1];
        SW.Stop(); dm_add.M33 = 1;
    }
    /// <summary>
    /// Same sums as ResetStart23 through Matrix3.AddInto, each stored in its own slot of d24.
    /// </summary>
    void ResetStart25()
    {
        Matrix3[] d23 = new Matrix3[SL];
        Matrix3[] d24 = new Matrix3[SL];
        for (int i = 0; i < d23.Length; i++)
        {
            d23[i] = new Matrix3(Random.value, Random.value, Random.value);
            d24[i] = new Matrix3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d23.Length; i++)
            Matrix3.AddInto(ref d23[i], ref d23[d23.Length - 1], ref d24[i]);
        SW.Stop();
    }
    /// <summary>
    /// Times Matrix3 * Matrix3 against the last element and stores each product.
    /// </summary>
    void ResetStart18()
    {
        Matrix3[] d23 = new Matrix3[SL];
        Matrix3[] d24 = new Matrix3[SL];
        for (int i = 0; i < d23.Length; i++)
        {
            d23[i] = new Matrix3(Random.value, Random.value, Random.value);
            d24[i] = new Matrix3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d23.Length; i++)
            d24[i] = d23[i] * d23[d23.Length - 1];
        SW.Stop();
    }
    /// <summary>
    /// Same products through Matrix3.Multiply with ref arguments.
    /// </summary>
    void ResetStart19()
    {
        Matrix3[] d23 = new Matrix3[SL];
        Matrix3[] d24 = new Matrix3[SL];
        for (int i = 0; i < d23.Length; i++)
        {
            d23[i] = new Matrix3(Random.value, Random.value, Random.value);
            d24[i] = new Matrix3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d23.Length; i++)
            Matrix3.Multiply(ref d23[i], ref d23[d23.Length - 1], ref d24[i]);
        SW.Stop();
    }
    /// <summary>
    /// Times Matrix3 * Vec3, pairing each matrix with its own random vector.
    /// </summary>
    void ResetStart20()
    {
        Matrix3[] d23 = new Matrix3[SL];
        Vec3[] dv1 = new Vec3[SL];
        Vec3[] dv2 = new Vec3[SL];
        for (int i = 0; i < d23.Length; i++)
        {
            d23[i] = new Matrix3(Random.value, Random.value, Random.value);
            dv1[i] = new Vec3(Random.value, Random.value, Random.value);
            dv2[i] = new Vec3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d23.Length; i++)
            dv2[i] = d23[i] * dv1[i];
        SW.Stop();
    }
    /// <summary>
    /// Same product through Matrix3.TransformVector with an out result.
    /// </summary>
    void ResetStart24()
    {
        Matrix3[] d23 = new Matrix3[SL];
        Vec3[] dv1 = new Vec3[SL];
        Vec3[] dv2 = new Vec3[SL];
        for (int i = 0; i < d23.Length; i++)
        {
            d23[i] = new Matrix3(Random.value, Random.value, Random.value);
            dv1[i] = new Vec3(Random.value, Random.value, Random.value);
            dv2[i] = new Vec3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d23.Length; i++)
            Matrix3.TransformVector(ref d23[i], ref dv1[i], out dv2[i]);
        SW.Stop();
    }
    /// <summary>
    /// Times Vec3 + against the last element; d10.Z is written after SW stops.
    /// </summary>
    void ResetStart11()
    {
        Vec3[] d24 = new Vec3[SL];
        for (int i = 0; i < d24.Length; i++)
            d24[i] = new Vec3(Random.value, Random.value, Random.value);
        Vec3 d10 = new Vec3();
        SW.Reset(); SW.Start();
        for (int i = 0; i < d24.Length; i++)
            d10 = d24[i] + d24[d24.Length - 1];
        SW.Stop();
        d10.Z = 0;
    }
    /// <summary>
    /// Matrix3x3.Add with ref inputs and an out result into d25, the method form of ResetStart15.
    /// </summary>
    void ResetStart17()
    {
        Matrix3x3[] d24 = new Matrix3x3[SL];
        Matrix3x3[] d25 = new Matrix3x3[SL];
        for (int i = 0; i < d24.Length; i++)
        {
            d24[i] = new Matrix3x3(Random.value, Random.value, Random.value);
            d25[i] = new Matrix3x3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d24.Length; i++)
            Matrix3x3.Add(ref d24[i], ref d24[d24.Length - 1], out d25[i]);
        SW.Stop();
    }
    /// <summary>
    /// Matrix3x3.Mull, the ref and out form of the product timed in ResetStart12.
    /// </summary>
    void ResetStart21()
    {
        Matrix3x3[] d24 = new Matrix3x3[SL];
        Matrix3x3[] d25 = new Matrix3x3[SL];
        for (int i = 0; i < d24.Length; i++)
        {
            d24[i] = new Matrix3x3(Random.value, Random.value, Random.value);
            d25[i] = new Matrix3x3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d24.Length; i++)
            Matrix3x3.Mull(ref d24[i], ref d24[d24.Length - 1], out d25[i]);
        SW.Stop();
    }
    /// <summary>
    /// Matrix3x3 + operator against the last element; only the final sum stays in dm_add.
    /// </summary>
    void ResetStart15()
    {
        Matrix3x3[] d25 = new Matrix3x3[SL];
        for (int i = 0; i < d25.Length; i++)
            d25[i] = new Matrix3x3(Random.value, Random.value, Random.value);
        Matrix3x3 dm_add = new Matrix3x3();
        SW.Reset(); SW.Start();
        for (int i = 0; i < d25.Length; i++)
            dm_add = d25[i] + d25[d25.Length - 1];
        SW.Stop(); dm_add.M11 = 1;
    }
    /// <summary>
    /// The allocation and the fill with Matrix3x3.identity are timed together.
    /// </summary>
    void ResetStart16()
    {
        SW.Reset(); SW.Start();
        Matrix3x3[] d25 = new Matrix3x3[SL];
        for (int i = 0; i < d25.Length; i++)
            d25[i] = Matrix3x3.identity;
        SW.Stop();
    }
    /// <summary>
    /// Matrix3x3 * Matrix3x3 against the last element, each product stored in d25.
    /// </summary>
    void ResetStart12()
    {
        Matrix3x3[] d24 = new Matrix3x3[SL];
        Matrix3x3[] d25 = new Matrix3x3[SL];
        for (int i = 0; i < d24.Length; i++)
        {
            d24[i] = new Matrix3x3(Random.value, Random.value, Random.value);
            d25[i] = new Matrix3x3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d24.Length; i++)
            d25[i] = d24[i] * d24[d24.Length - 1];
        SW.Stop();
    }
    /// <summary>
    /// Matrix3x3 * Vec3 with one random vector per matrix.
    /// </summary>
    void ResetStart29()
    {
        Matrix3x3[] d24 = new Matrix3x3[SL];
        Vec3[] dv1 = new Vec3[SL];
        Vec3[] dv2 = new Vec3[SL];
        for (int i = 0; i < d24.Length; i++)
        {
            d24[i] = new Matrix3x3(Random.value, Random.value, Random.value);
            dv1[i] = new Vec3(Random.value, Random.value, Random.value);
            dv2[i] = new Vec3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d24.Length; i++)
            dv2[i] = d24[i] * dv1[i];
        SW.Stop();
    }
    /// <summary>
    /// Matrix3x3.MullV, the out form of the product in ResetStart29.
    /// </summary>
    void ResetStart27()
    {
        Matrix3x3[] d24 = new Matrix3x3[SL];
        Vec3[] dv1 = new Vec3[SL];
        Vec3[] dv2 = new Vec3[SL];
        for (int i = 0; i < d24.Length; i++)
        {
            d24[i] = new Matrix3x3(Random.value, Random.value, Random.value);
            dv1[i] = new Vec3(Random.value, Random.value, Random.value);
            dv2[i] = new Vec3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < d24.Length; i++)
            Matrix3x3.MullV(ref d24[i], ref dv1[i], out dv2[i]);
        SW.Stop();
    }
    /// <summary>
    /// Vec3.Add with an out result. Unlike ResetStart11 it adds pairs from two random arrays, and
    /// d10 is declared after SW starts, so creating it is inside the measured time.
    /// </summary>
    void ResetStart09()
    {
        Vec3[] d24 = new Vec3[SL];
        Vec3[] d25 = new Vec3[SL];
        for (int i = 0; i < d24.Length; i++)
        {
            d24[i] = new Vec3(Random.value, Random.value, Random.value);
            d25[i] = new Vec3(Random.value, Random.value, Random.value);
        }
        SW.Reset(); SW.Start();
        Vec3 d10 = new Vec3();
        for (int i = 0; i < d24.Length; i++)
            Vec3.Add(ref d24[i], ref d25[i], out d10);
        SW.Stop();
        d10.Z = 0;
    }
    /// <summary>
    /// Allocation plus new Matrix3x3() per element, timed together.
    /// </summary>
    void ResetStart10()
    {
        SW.Reset(); SW.Start();
        Matrix3x3[] d25 = new Matrix3x3[SL];
        for (int i = 0; i < d25.Length; i++)
            d25[i] = new Matrix3x3();
        SW.Stop();
    }
    /// <summary>
    /// Vector3 + against the last element; vm_add.x is written after SW stops.
    /// </summary>
    void ResetStart07()
    {
        Vector3[] v16 = new Vector3[SL];
        for (int i = 0; i < v16.Length; i++)
            v16[i] = new Vector3(Random.value, Random.value, Random.value);
        Vector3 vm_add = new Vector3();
        SW.Reset(); SW.Start();
        for (int i = 0; i < v16.Length; i++)
            vm_add = v16[i] + v16[v16.Length - 1];
        SW.Stop(); vm_add.x = 0;
    }
    /// <summary>
    /// Allocation plus new Vector3() per element, timed together; ResetStart02 does the same with
    /// Vector3.zero.
    /// </summary>
    void ResetStart01()
    {
        SW.Reset(); SW.Start();
        Vector3[] v16 = new Vector3[SL];
        for (int i = 0; i < v16.Length; i++)
            v16[i] = new Vector3();
        SW.Stop();
    }
    /// <summary>
    /// Only the ref constructor calls are timed; the Vector3 inputs and the Vec3.Zero fill are
    /// prepared before SW starts.
    /// </summary>
    void ResetStart26()
    {
        Vector3[] v16 = new Vector3[SL];
        Vec3[] dv1 = new Vec3[SL];
        for (int i = 0; i < v16.Length; i++)
        {
            v16[i] = new Vector3(Random.value, Random.value, Random.value);
            dv1[i] = Vec3.Zero;
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < v16.Length; i++)
            dv1[i] = new Vec3(ref v16[i]);
        SW.Stop();
    }
    /// <summary>
    /// Same inputs as ResetStart26, but Assign writes into the Vec3 already in the array through
    /// its element reference.
    /// </summary>
    void ResetStart28()
    {
        Vector3[] v16 = new Vector3[SL];
        Vec3[] dv1 = new Vec3[SL];
        for (int i = 0; i < v16.Length; i++)
        {
            v16[i] = new Vector3(Random.value, Random.value, Random.value);
            dv1[i] = Vec3.Zero;
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < v16.Length; i++)
            dv1[i].Assign(ref v16[i]);
        SW.Stop();
    }
    /// <summary>
    /// Vector3.zero per element, with the allocation inside the measured time.
    /// </summary>
    void ResetStart02()
    {
        SW.Reset(); SW.Start();
        Vector3[] v16 = new Vector3[SL];
        for (int i = 0; i < v16.Length; i++)
            v16[i] = Vector3.zero;
        SW.Stop();
    }
    /// <summary>
    /// new Vec3() per element, allocation included.
    /// </summary>
    void ResetStart03()
    {
        SW.Reset(); SW.Start();
        Vec3[] d24 = new Vec3[SL];
        for (int i = 0; i < d24.Length; i++)
            d24[i] = new Vec3();
        SW.Stop();
    }
    /// <summary>
    /// Vec3.Zero per element, allocation included.
    /// </summary>
    void ResetStart04()
    {
        SW.Reset(); SW.Start();
        Vec3[] d24 = new Vec3[SL];
        for (int i = 0; i < d24.Length; i++)
            d24[i] = Vec3.Zero;
        SW.Stop();
    }
    /// <summary>
    /// Matrix4x4.identity per element, allocation included.
    /// </summary>
    void ResetStart05()
    {
        SW.Reset(); SW.Start();
        Matrix4x4[] m16 = new Matrix4x4[SL];
        for (int i = 0; i < m16.Length; i++)
            m16[i] = Matrix4x4.identity;
        SW.Stop();
    }
    /// <summary>
    /// new Matrix4x4() per element gives all-zero matrices; allocation included.
    /// </summary>
    void ResetStart06()
    {
        SW.Reset(); SW.Start();
        Matrix4x4[] m16 = new Matrix4x4[SL];
        for (int i = 0; i < m16.Length; i++)
            m16[i] = new Matrix4x4();
        SW.Stop();
    }
    /// <summary>
    /// Matrix4x4 products of all-zero matrices, each against the last, stored in m17.
    /// </summary>
    void ResetStart08()
    {
        Matrix4x4[] m16 = new Matrix4x4[SL];
        Matrix4x4[] m17 = new Matrix4x4[SL];
        for (int i = 0; i < m16.Length; i++)
        {
            m16[i] = new Matrix4x4();
            m17[i] = new Matrix4x4();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < m16.Length; i++)
            m17[i] = m16[i] * m16[m16.Length - 1];
        SW.Stop();
    }
    /// <summary>
    /// new Matrix3() per element with the allocation timed.
    /// </summary>
    void ResetStart14()
    {
        SW.Reset(); SW.Start();
        Matrix3[] d23 = new Matrix3[SL];
        for (int i = 0; i < d23.Length; i++)
            d23[i] = new Matrix3();
        SW.Stop();
    }
    /// <summary>
    /// Matrix3.Identity() called once per element, allocation included.
    /// </summary>
    void ResetStart22()
    {
        SW.Reset(); SW.Start();
        Matrix3[] d23 = new Matrix3[SL];
        for (int i = 0; i < d23.Length; i++)
            d23[i] = Matrix3.Identity();
        SW.Stop();
    }
    /// <summary>
    /// Unity defines Matrix4x4 * Vector4, so each Vector3 is widened to a Vector4 with w 0, and the
    /// cast turns the Vector4 result back into a Vector3.
    /// </summary>
    void ResetStart30()
    {
        Matrix4x4[] m16 = new Matrix4x4[SL];
        Vector3[] v16 = new Vector3[SL];
        Vector3[] v17 = new Vector3[SL];
        for (int i = 0; i < m16.Length; i++)
        {
            m16[i] = new Matrix4x4();
            v16[i] = new Vector3(Random.value, Random.value, Random.value);
            v17[i] = new Vector3();
        }
        SW.Reset(); SW.Start();
        for (int i = 0; i < m16.Length; i++)
            v17[i] = (Vector3)(m16[i] * (v16[i]));
        SW.Stop();
    }
}
