// A namespace that a file imports and that holds no type of its own.
namespace Cyronor.Base.Data { }
