/*
 * Logger holds a lock-guarded list of listeners and registers itself in NameRegistrar under
 * "logger." plus its name. getLogger uses that registration to hand out one shared Logger per
 * name. NameRegistrar is a process-wide singleton Hashtable from string keys to objects. Its get
 * throws NotFoundException for a missing or null entry, while getIfExists returns null. The dump
 * methods list each entry's key and type name, and with detail they let dumpable entries write
 * themselves, indented one level deeper. The static log method does nothing with the event it
 * receives.
 */
using WelvoLia.PCPOS.MideFen.MessageEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WelvoLia.PCPOS.MideFen.RenvolioLogger
{
    public class Logger
    {
        private string name;
        /// <summary>
        /// Every read or change of this list locks on the list object itself.
        /// </summary>
        private ArrayList listeners;

        public Logger()
        {
            listeners = new ArrayList();
            name = "";
        }

        public void addListener(LogListener l)
        {
            lock (listeners)
            {
                listeners.Add(l);
            }
        }

        public void removeListener(LogListener l)
        {
            lock (listeners)
            {
                listeners.Remove(l);
            }
        }

        public void removeAllListeners()
        {
            lock (listeners)
            {
                // Listeners that implement IDisposable are disposed before the list is cleared,
                // all under the lock, so no listener can be added in between.
                foreach (object ob in listeners)
                {
                    if (ob is IDisposable)
                        ((IDisposable)ob).Dispose();
                }
                listeners.Clear();
            }
        }

        public static void log(LogEvent evt)
        {
        }

        public void setName(string name)
        {
            this.name = name;
            // The registrar's Add throws if the key is already taken, so naming a second logger
            // with a name in use fails here.
            NameRegistrar.register("logger." + name, this);
        }

        public void destroy()
        {
            // Unregisters using the current name, then disposes and drops all listeners.
            NameRegistrar.unregister("logger." + name);
            removeAllListeners();
        }

        /// <summary>
        /// Returns the logger already registered for the name, or creates and registers a new one.
        /// The lookup and the registration hold the registrar's lock, so two threads asking for the
        /// same new name get the same logger.
        /// </summary>
        public static Logger getLogger(string name)
        {
            Logger logger;
            // register locks this same Hashtable, and Monitor locks are reentrant, so setName can
            // register inside this block without deadlocking.
            lock (NameRegistrar.getMap())
            {
                try
                {
                    // If the key holds an object that is not a Logger, the cast throws
                    // InvalidCastException rather than creating a logger.
                    logger = (Logger)NameRegistrar.get("logger." + name);
                }
                catch (NotFoundException e)
                {
                    logger = new Logger();
                    logger.setName(name);
                }
            }
            return logger;
        }

        public String getName()
        {
            return name;
        }

        public bool hasListeners()
        {
            lock (listeners)
            {
                return listeners.Count > 0;
            }
        }

    }
    public class NameRegistrar : Loggeable
      
    {
        /// <summary>
        /// Created once, eagerly; the private constructor makes this the only instance.
        /// </summary>
        private static NameRegistrar instance = new NameRegistrar();

        private Hashtable registrar;
        
        private NameRegistrar()
        {
           registrar = new Hashtable();
        }
       
        public static Hashtable getMap()
        {
            return getInstance().registrar;
        }

        
        public static NameRegistrar getInstance()
        {
            return instance;
        }

        
        public override String ToString()
        {
            return instance.GetType().ToString();
        }

        
        public static void register(String key, Object value)
        {
            Hashtable r = getMap();
            lock (r)
            {
                // Hashtable.Add throws ArgumentException on a duplicate key, so a key must be
                // unregistered before it can be reused.
                r.Add(key, value);
            }
        }

        
        public static void unregister(String key)
        {
            Hashtable r = getMap();
            lock (r)
            {
                r.Remove(key);
            }
        }

        
        public static Object get(string key)
        {
            // Reads without the lock. Hashtable allows this alongside a single writer, and every
            // write here happens under the lock.
            Object obj = getMap()[key];
            if (obj == null) throw new NotFoundException(key);
            return obj;
        }

        
        public static Object getIfExists(string key)
        {
            return getMap()[key];
        }

        
        public void dump(StreamWriter p, String indent)
        {
            dump(p, indent, false);
        }
        public void dump(StringBuilder p, String indent, String tableName)
        {
            dump(p, indent, false, tableName);
        }

        /// <summary>
        /// The registrar stays locked while nested entries dump themselves, so registration blocks
        /// until the dump ends.
        /// </summary>
        public void dump(StreamWriter p, String indent, bool detail)
        {
            String inner = indent + "  ";
            p.WriteLine(indent + "--- name-registrar ---");
            lock (registrar)
            {
                foreach (DictionaryEntry entry in registrar)
                {
                    Object value = entry.Value;
                    p.WriteLine(inner + entry.Key.ToString() + ": " + value.GetType().Name);
                    if (detail && value is Loggeable)
                        ((Loggeable)value).dump(p, inner + "  ");
                }
            }
        }
        public void dump(StringBuilder p, String indent, bool detail, String tableName)
        {
            String inner = indent + "  ";
            // Unlike the StreamWriter version, each line is preceded by a newline instead of
            // ending with one, and tableName is passed through to nested dumps.
            p.Append(Environment.NewLine + indent + "--- name-registrar ---");
            lock (registrar)
            {
                foreach (DictionaryEntry entry in registrar)
                {
                    Object value = entry.Value;
                    p.Append(Environment.NewLine + inner + entry.Key.ToString() + ": " + value.GetType().Name);
                    if (detail && value is Loggeable)
                        ((Loggeable)value).dump(p, inner + "  ", tableName);
                }
            }
        }
    }
    public class NotFoundException : System.Exception
    {
        public NotFoundException()
        {

        }
        public NotFoundException(String detail)
            : base(detail)
        {

        }
        static long serialVersionUID = 8744022794646381475L;
    }
}
