using System;
using System.ServiceModel;

namespace JalreRio.Bookshelf
{
    /// <summary>
    /// Signature matches EventHandler but is a separate delegate type.
    /// </summary>
    public delegate void PersistStateDelegate(object sender, EventArgs ea);
}
