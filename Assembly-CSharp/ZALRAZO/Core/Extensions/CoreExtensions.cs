namespace ZALRAZO.Core.Extensions { }

namespace ZALRAZO.Core.Utils.Extensions { }
