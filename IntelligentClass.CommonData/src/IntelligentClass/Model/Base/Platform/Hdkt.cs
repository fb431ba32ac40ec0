/*
 * Binds the hdkt section, but it declares no members, so its content is discarded.
 */
using Newtonsoft.Json;

namespace IntelligentClass.Model.Base.Platform
{
    internal class Hdkt
    {
    }
}
