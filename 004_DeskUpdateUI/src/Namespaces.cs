// A namespace that files import and that holds no type of its own.
namespace Cyronor.Installer.Abstractions { }
