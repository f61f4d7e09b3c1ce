// Namespaces some files import and use no type of.
namespace ValteNor.Resources { }
namespace ValteNor.Views { }
namespace ValteNor.Shell { }
namespace ValteNor.ViewModels { }
namespace CommApiInterop.LoggingService { }
