// Stand-in for the application server behind IKNmSupagWCF, which cannot be had here. It serves
// the contract over net.tcp (framing, binary session encoding, no security) on 127.0.0.1 at the
// port given as its first argument: the framing loop and the dispatcher are here, the answers in
// Servicio.cs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using KNmSupagBD.ServiceReference;

namespace KNmSupagWCF
{
    class Program
    {
        static readonly string ns = typeof(IKNmSupagWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        static readonly Type[] conocidos = { typeof(object[]) };

        static void Main(string[] args)
        {
            int puerto = int.Parse(args[0]);
            TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            Console.WriteLine("Escuchando en net.tcp://127.0.0.1:" + puerto);
            while (true)
            {
                TcpClient cliente = escucha.AcceptTcpClient();
                Task.Run(() => Atender(cliente));
            }
        }

        // Una conexión es una sesión: un objeto de servicio y un codificador de sesión.
        static void Atender(TcpClient cliente)
        {
            try
            {
                using (cliente)
                {
                    Stream s = cliente.GetStream();
                    int tipo;
                    // The version, mode, via and encoding records are skipped without being
                    // checked. A WCF net.tcp listener checks them and answers a mismatch with a
                    // fault record.
                    while ((tipo = LeerByte(s)) != 0x0C)
                    {
                        if (tipo == 0x00) Leer(s, 2);
                        else if (tipo == 0x01 || tipo == 0x03) Leer(s, 1);
                        else if (tipo == 0x02) Leer(s, LeerTamano(s));
                        else throw new InvalidDataException("Registro de preámbulo desconocido: " + tipo);
                    }
                    s.WriteByte(0x0B);

                    MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                    Servicio servicio = new Servicio();
                    while ((tipo = LeerByte(s)) == 0x06)
                    {
                        int tamano = LeerTamano(s);
                        byte[] buffer = buffers.TakeBuffer(tamano);
                        Leer(s, tamano, buffer);
                        Message pedido = codificador.ReadMessage(new ArraySegment<byte>(buffer, 0, tamano), buffers);
                        Message respuesta = Despachar(servicio, pedido);
                        respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
                        ArraySegment<byte> salida = codificador.WriteMessage(respuesta, int.MaxValue, buffers);
                        s.WriteByte(0x06);
                        EscribirTamano(s, salida.Count);
                        s.Write(salida.Array, salida.Offset, salida.Count);
                        buffers.ReturnBuffer(salida.Array);
                    }
                    if (tipo == 0x07)
                        s.WriteByte(0x07);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Conexión terminada: " + e.Message);
            }
        }

        // Busca la operación por su Action, lee sus parámetros del cuerpo, la llama en el servicio
        // de la sesión y arma la respuesta (o un fault con el texto de la excepción).
        static Message Despachar(Servicio servicio, Message pedido)
        {
            // An unknown Action makes First throw, which ends the connection. WCF instead answers
            // with an ActionNotSupported fault.
            MethodInfo metodo = typeof(IKNmSupagWCF).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] args = new object[parametros.Length];
            XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
            lector.ReadStartElement(metodo.Name, ns);
            for (int i = 0; i < parametros.Length; i++)
            {
                if (!parametros[i].IsOut)
                    args[i] = Serializador(parametros[i]).ReadObject(lector);
            }
            Console.WriteLine(metodo.Name + "(" + string.Join(", ", args.Select(Texto)) + ")");

            try
            {
                object resultado = metodo.Invoke(servicio, args);
                OperationContractAttribute operacion = metodo.GetCustomAttribute<OperationContractAttribute>();
                return Message.CreateMessage(pedido.Version, operacion.ReplyAction, new Cuerpo(w =>
                {
                    w.WriteStartElement(metodo.Name + "Response", ns);
                    if (metodo.ReturnType != typeof(void))
                        new DataContractSerializer(metodo.ReturnType, metodo.Name + "Result", ns, conocidos).WriteObject(w, resultado);
                    for (int i = 0; i < parametros.Length; i++)
                    {
                        if (parametros[i].ParameterType.IsByRef)
                            Serializador(parametros[i]).WriteObject(w, args[i]);
                    }
                    w.WriteEndElement();
                }));
            }
            catch (TargetInvocationException e)
            {
                return Message.CreateMessage(pedido.Version, new FaultCode("Sender"), e.InnerException.Message,
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
        }

        static DataContractSerializer Serializador(ParameterInfo parametro)
        {
            Type tipo = parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
            return new DataContractSerializer(tipo, parametro.Name, ns, conocidos);
        }

        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        static int LeerByte(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0)
                throw new EndOfStreamException("El cliente cerró la conexión");
            return b;
        }

        static void Leer(Stream s, int tamano, byte[] buffer = null)
        {
            s.ReadExactly(buffer ?? new byte[tamano], 0, tamano);
        }

        // Tamaños en 7 bits por byte, el bit alto indica que sigue otro byte.
        static int LeerTamano(Stream s)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = LeerByte(s);
                tamano |= (b & 0x7F) << corrimiento;
                if (b < 0x80)
                    return tamano;
            }
        }

        static void EscribirTamano(Stream s, int tamano)
        {
            while (tamano >= 0x80)
            {
                s.WriteByte((byte)(tamano | 0x80));
                tamano >>= 7;
            }
            s.WriteByte((byte)tamano);
        }
    }

    class Cuerpo : BodyWriter
    {
        readonly Action<XmlDictionaryWriter> escribir;

        public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
        {
            this.escribir = escribir;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            escribir(writer);
        }
    }
}
