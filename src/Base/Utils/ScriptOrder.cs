/*
 * An attribute carrying an integer order value set through its constructor.
 */
using System;

namespace Base.Utils
{
    public class ScriptOrder : Attribute
    {
        public int Order;

        public ScriptOrder(int order)
        {
            Order = order;
        }
    }
}
