// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): how the in-memory stand-in
// keeps a business object's working copy apart from the saved data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using InsERT.Moria.ModelDanych;

namespace InsERT.Moria.Sfera
{
    /// <summary>
    /// Marks a field that is not part of an entity's data (its validation state).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class PozaStanemAttribute : Attribute
    {
    }

    /// <summary>
    /// Copies and compares the data a contractor owns (its contacts, addresses, accounts, ...).
    /// Dictionary entries and other contractors are shared, never copied.
    /// </summary>
    internal static class StanEncji
    {
        public static T Kopiuj<T>(T korzen) where T : Encja
        {
            T kopia = (T)Activator.CreateInstance(korzen.GetType(), true);
            KopiujDo(korzen, kopia);
            return kopia;
        }

        /// <summary>
        /// Overwrites cel with a copy of zrodlo's data, keeping cel's identity.
        /// </summary>
        public static void KopiujDo(Encja zrodlo, Encja cel)
        {
            var kopie = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [zrodlo] = cel };
            PrzepiszPola(zrodlo, cel, zrodlo, kopie);
        }

        public static string Odcisk(Encja korzen)
        {
            var sb = new StringBuilder();
            Odcisk(korzen, korzen, sb, new HashSet<object>(ReferenceEqualityComparer.Instance));
            return sb.ToString();
        }

        private static bool Wspolny(object o, Encja korzen)
        {
            return o is ElementSlownika || (o is Podmiot && !ReferenceEquals(o, korzen));
        }

        private static object Kopia(object o, Encja korzen, Dictionary<object, object> kopie)
        {
            if (o == null || o is string || o.GetType().IsValueType || Wspolny(o, korzen))
                return o;
            if (kopie.TryGetValue(o, out object gotowa))
                return gotowa;
            if (o is IList lista)
            {
                var nowa = (IList)Activator.CreateInstance(o.GetType());
                kopie[o] = nowa;
                foreach (object element in lista)
                    nowa.Add(Kopia(element, korzen, kopie));
                return nowa;
            }
            object kopia = Activator.CreateInstance(o.GetType(), true);
            kopie[o] = kopia;
            PrzepiszPola(o, kopia, korzen, kopie);
            return kopia;
        }

        private static void PrzepiszPola(object zrodlo, object cel, Encja korzen, Dictionary<object, object> kopie)
        {
            foreach (FieldInfo pole in Pola(zrodlo.GetType()))
                pole.SetValue(cel, Kopia(pole.GetValue(zrodlo), korzen, kopie));
        }

        private static void Odcisk(object o, Encja korzen, StringBuilder sb, HashSet<object> odwiedzone)
        {
            if (o == null)
            {
                sb.Append("null;");
                return;
            }
            if (o is string || o.GetType().IsValueType)
            {
                sb.Append(Convert.ToString(o, CultureInfo.InvariantCulture)).Append(';');
                return;
            }
            if (Wspolny(o, korzen))
            {
                sb.Append('#').Append(RuntimeHelpers.GetHashCode(o)).Append(';');
                return;
            }
            if (!odwiedzone.Add(o))
            {
                sb.Append("^;");
                return;
            }
            sb.Append('{');
            if (o is IEnumerable lista)
            {
                foreach (object element in lista)
                    Odcisk(element, korzen, sb, odwiedzone);
            }
            else
            {
                foreach (FieldInfo pole in Pola(o.GetType()))
                    Odcisk(pole.GetValue(o), korzen, sb, odwiedzone);
            }
            sb.Append('}');
        }

        /// <summary>
        /// Instance fields of the type and its bases, without the validation state.
        /// </summary>
        private static IEnumerable<FieldInfo> Pola(Type typ)
        {
            for (; typ != null && typ != typeof(object); typ = typ.BaseType)
            {
                foreach (FieldInfo pole in typ.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!pole.IsDefined(typeof(PozaStanemAttribute)))
                        yield return pole;
                }
            }
        }
    }
}
