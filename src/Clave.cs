/*
 * Holds two settable string properties, Valor and Key, with no other behavior.
 */
namespace CustomFolder4 {
    class Clave {
        public string Valor { get; set; }
        public string Key { get; set; }
    }
}
