using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace KNmRcond.Tests
{
    // Arranca el stand-in KNmRcondWCF.exe con mono, en un puerto libre y una carpeta temporal nueva
    public class ServidorFixture : IDisposable
    {
        public readonly string Carpeta = Path.Combine(Path.GetTempPath(), "knmrcond-" + Guid.NewGuid().ToString("N"));
        public readonly string Puerto;
        readonly StringBuilder salida = new StringBuilder();
        Process proceso;

        public ServidorFixture()
        {
            Directory.CreateDirectory(Carpeta);
            // Port 0 makes the system pick a free port; it is read and the listener stopped so
            // that the server can bind it.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            var listo = new ManualResetEventSlim();
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KNmRcondWCF.exe") + "\" " + Puerto)
            {
                WorkingDirectory = Carpeta, UseShellExecute = false, RedirectStandardOutput = true
            };
            proceso = new Process { StartInfo = info };
            // Output lines arrive on another thread, so the buffer is locked here and in Salida.
            proceso.OutputDataReceived += (s, e) =>
            {
                lock (salida) salida.AppendLine(e.Data);
                if (e.Data != null && e.Data.Contains("escuchando")) listo.Set();
            };
            proceso.Start();
            proceso.BeginOutputReadLine();
            // Readiness is the line with "escuchando" that the server prints after opening its
            // host; without it within 30 seconds the fixture fails.
            Assert.True(listo.Wait(30000), "el stand-in no arranco");
        }

        public string Salida
        {
            get { lock (salida) return salida.ToString(); }
        }

        public void Detener()
        {
            // Waiting for exit keeps a later Iniciar or the folder delete from running while the
            // old process still holds the port or its files.
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
            Directory.Delete(Carpeta, true);
        }
    }

    public class KNmRcondTests : IClassFixture<ServidorFixture>
    {
        readonly ServidorFixture servidor;
        object datos;
        string error;
        object owner;

        public KNmRcondTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Each call logs in as "ana" and leaves the login output in datos, which the login test
        /// reads afterwards.
        /// </summary>
        KNmRcondBD.KNmRcond Conectado()
        {
            var cliente = new KNmRcondBD.KNmRcond();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return cliente;
        }

        object[] Sql(KNmRcondBD.KNmRcond cliente, params object[] sql)
        {
            Assert.Equal(0, cliente.EjecutarSQL(sql, out datos, out error));
            return (object[])datos;
        }

        [Fact]
        public void ProgramLogin_UsuarioDevuelveUsuario_VacioDevuelveError()
        {
            var cliente = Conectado();
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario requerido", error);
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaConsulta_ErrorDeSQLite()
        {
            var cliente = Conectado();
            Sql(cliente, "CREATE TABLE sql1 (id INTEGER, nombre TEXT)");
            Assert.Equal(new object[] { 2 }, Sql(cliente, "INSERT INTO sql1 VALUES (@p1, @p2), (@p3, @p4)", 1, "uno", 2, "dos"));
            // Each row arrives as one string with its values joined by tabs.
            Assert.Equal(new object[] { "1\tuno", "2\tdos" }, Sql(cliente, "SELECT * FROM sql1 ORDER BY id"));
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out datos, out error));
            Assert.Contains("no such table: nada", error);
        }

        [Fact]
        public void EjecutarSQL_TrasReiniciarElServidor_ReconectaYHaceLogin()
        {
            var cliente = Conectado();
            var otro = Conectado();
            Sql(cliente, "CREATE TABLE reco (id INTEGER)");
            Sql(cliente, "INSERT INTO reco VALUES (7)");
            // The restart keeps empresa.db in the same folder, so the row 7 written before is
            // still there.
            servidor.Detener();
            servidor.Iniciar();
            Assert.Equal(new object[] { "7" }, Sql(cliente, "SELECT id FROM reco"));
            // Un login que pierde la conexion es un error
            Assert.Equal(1, otro.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
        }

        [Fact]
        public void Generic_DevuelveLosValores_DBNullComoTextoVacio()
        {
            var cliente = Conectado();
            Assert.Equal(2, cliente.Generic(new object[] { "a", 5 }, out datos));
            Assert.Equal(new object[] { "a", 5 }, datos);
            // The test expects DBNull to reach the server as one empty string, so the count is 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_EsAhora()
        {
            Assert.InRange(Conectado().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_CadaEmpresaTieneSusTablas()
        {
            var cliente = Conectado();
            // Company "1" uses empresa1.db and company "2" uses empresa2.db, which has no emp1
            // table.
            cliente.AsignaEmpresa(new object[] { "1" });
            Sql(cliente, "CREATE TABLE emp1 (id INTEGER)");
            cliente.AsignaEmpresa(new object[] { "2" });
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT * FROM emp1" }, out datos, out error));
            Assert.Contains("no such table", error);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UnaLineaPorPrograma()
        {
            Conectado().BuscarPathProgramaArreglo(new object[] { "NmPrg1", "NmPrg2" }, "-p", "A", "ana", out datos);
            Assert.Equal(new object[] { Path.Combine(servidor.Carpeta, "NmPrg1.exe") + " -p A ana", Path.Combine(servidor.Carpeta, "NmPrg2.exe") + " -p A ana" }, datos);
        }

        [Fact]
        public void GenerarRMT_EscribeElArchivoEnElServidor()
        {
            Assert.Equal(0, Conectado().GenerarRMT(new object[] { "reporte", "linea", 3 }));
            // The first value names the file; each remaining value becomes one line, so the number
            // 3 is written as "3".
            Assert.Equal(new[] { "linea", "3" }, File.ReadAllLines(Path.Combine(servidor.Carpeta, "reporte.RMT")));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Conectado().ActualizarSalidas("PRG01");
            // The server's output reaches the fixture asynchronously, so it is polled for up to 50
            // × 100 ms.
            for (int i = 0; i < 50 && !servidor.Salida.Contains("ActualizarSalidas PRG01"); i++)
                Thread.Sleep(100);
            Assert.Contains("ActualizarSalidas PRG01", servidor.Salida);
        }

        [Fact]
        public void IAppServer_Proveedores()
        {
            var cliente = Conectado();
            Sql(cliente, "CREATE TABLE prov (id INTEGER PRIMARY KEY, nombre TEXT)");
            int errores, filas;
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("prov", "1\tuno\n2\tdos", 0, out errores, ref owner));
            // Id 1 already exists, so that line fails and comes back as the rejected delta with
            // one error.
            Assert.Equal("1\tuno", cliente.AS_ApplyUpdates("prov", "1\tuno", 0, out errores, ref owner));
            Assert.Equal(1, errores);
            Assert.Contains("prov", ((string)cliente.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("id\tnombre", cliente.AS_GetParams("prov", ref owner));
            object parametros = DBNull.Value;
            // An empty command text reads the whole table, and a count of 1 stops after the first
            // row.
            Assert.Equal("1\tuno", cliente.AS_GetRecords("prov", 1, out filas, 0, "", ref parametros, ref owner));
            Assert.Equal(1, filas);
            // The row value is matched against the first column, id, so 2 selects that row.
            Assert.Equal("2\tdos", cliente.AS_RowRequest("prov", 2, 0, ref owner));
            Assert.Equal("a\t1", cliente.AS_DataRequest("prov", new object[] { "a", 1 }));
            parametros = 0;
            // The value 0 is bound as @p1; the two rows with id above 0 are deleted and the count
            // 2 comes back in parametros.
            cliente.AS_Execute("prov", "DELETE FROM prov WHERE id > @p1", ref parametros, ref owner);
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void SinLogin_LanzaCOMExceptionConElMensajeDelServidor()
        {
            var cliente = new KNmRcondBD.KNmRcond();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            // Without a login the server raises a fault, and the test expects the client to turn
            // it into a COMException carrying that message.
            Assert.Contains("Sesion no iniciada", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var cliente = Conectado();
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out datos));
        }
    }
}
