// Stand-in del servidor de aplicaciones Kactus: una instancia por sesion; el SQL va a SQLite,
// una base por empresa en la carpeta de trabajo (empresa.db, o empresa{codigo}.db tras AsignaEmpresa).
// Un paquete del lado IAppServer es un texto: una linea por fila, valores separados por tabuladores.
// El login no comprueba la clave.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmRcondBD.ServiceReference;

namespace KNmRcondWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRcondWCF : IKNmRcondWCF
    {
        string usuario;
        string empresa = "";

        void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesion no iniciada");
        }

        // Abre la base de la empresa de la sesion
        SqliteConnection Conexion()
        {
            Sesion();
            var cn = new SqliteConnection("Data Source=empresa" + empresa + ".db");
            cn.Open();
            return cn;
        }

        // Comando con los parametros ligados como @p1, @p2, ...
        static SqliteCommand Comando(SqliteConnection cn, string sql, IEnumerable<object> parametros)
        {
            var cmd = new SqliteCommand(sql, cn);
            int i = 0;
            foreach (var valor in parametros ?? new object[0])
                cmd.Parameters.AddWithValue("@p" + (++i), valor);
            return cmd;
        }

        // Una linea por fila, hasta maximo filas (todas si maximo < 0)
        static List<string> Filas(IDataReader r, int maximo = -1)
        {
            var filas = new List<string>();
            while ((maximo < 0 || filas.Count < maximo) && r.Read())
                filas.Add(string.Join("\t", Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r[i]))));
            return filas;
        }

        // Ejecuta una operacion IAppServer: los errores de SQLite llegan al cliente como fault
        T Sql<T>(Func<SqliteConnection, T> operacion)
        {
            using (var cn = Conexion())
            {
                try
                {
                    return operacion(cn);
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        static string Columnas(SqliteConnection cn, string tabla)
        {
            using (var r = Comando(cn, "SELECT * FROM " + tabla + " LIMIT 0", null).ExecuteReader())
                return string.Join("\t", Enumerable.Range(0, r.FieldCount).Select(r.GetName));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var fallidas = new List<string>();
            using (var cn = Conexion())
                foreach (var linea in Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var valores = linea.Split('\t');
                    try
                    {
                        Comando(cn, "INSERT INTO " + ProviderName + " VALUES (" + string.Join(",", valores.Select((v, i) => "@p" + (i + 1))) + ")", valores).ExecuteNonQuery();
                    }
                    catch (SqliteException)
                    {
                        fallidas.Add(linea);
                    }
                }
            ErrorCount = fallidas.Count;
            return ErrorCount == 0 ? null : string.Join("\n", fallidas);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText;
            var parametros = Params;
            var filas = Sql(cn =>
            {
                using (var r = Comando(cn, sql, parametros).ExecuteReader())
                    return Filas(r, Count);
            });
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join("\t", Data);
        }

        public object AS_GetProviderNames()
        {
            return Sql(cn =>
            {
                using (var r = Comando(cn, "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).ExecuteReader())
                    return string.Join("\n", Filas(r));
            });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Sql(cn => Columnas(cn, ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Sql(cn =>
            {
                var sql = "SELECT * FROM " + ProviderName + " WHERE " + Columnas(cn, ProviderName).Split('\t')[0] + " = @p1";
                using (var r = Comando(cn, sql, new[] { Row }).ExecuteReader())
                    return string.Join("\n", Filas(r));
            });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            var parametros = Params == null ? null : new[] { Params };
            Params = Sql(cn => Comando(cn, CommandText, parametros).ExecuteNonQuery());
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var usuarioIN = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = new object[0];
            pStError = "";
            if (usuarioIN == "")
            {
                pStError = "Usuario requerido";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)string.Join(" ", Path.GetFullPath(p + ".exe"), pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            File.WriteAllLines(pDataIN[0] + ".RMT", pDataIN.Skip(1).Select(Convert.ToString));
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            using (var cn = Conexion())
            {
                try
                {
                    using (var r = Comando(cn, Convert.ToString(pDataIN[0]), pDataIN.Skip(1)).ExecuteReader())
                        pDataOUT = r.FieldCount == 0 ? new object[] { r.RecordsAffected } : Filas(r).ToArray<object>();
                    return 0;
                }
                catch (SqliteException ex)
                {
                    pDataOUT = new object[0];
                    pStError = ex.Message;
                    return 1;
                }
            }
        }
    }
}
