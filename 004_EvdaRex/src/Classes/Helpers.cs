// SignPDF imports com.evvirio.prosigner.mw.helpers, the signing library's helpers, and calls nothing
// from it: the namespace is declared here so that the import resolves.
namespace com.evvirio.prosigner.mw.helpers
{
}
