/* Stand-in for the one ole32 call that Outlook's activation needs under Mono (CoCreateInstance),
   which Mono makes for Activator.CreateInstance(Type.GetTypeFromCLSID(...)). It creates the
   Outlook stand-in's Application (ApplicationClass.Activate in this folder's assembly, through
   Mono's embedding API) and hands back its COM interface pointer. Mono loads this library as
   "libole32.so": put its folder on LD_LIBRARY_PATH. */
typedef struct _MonoAssembly MonoAssembly;
typedef struct _MonoAssemblyName MonoAssemblyName;
typedef struct _MonoImage MonoImage;
typedef struct _MonoClass MonoClass;
typedef struct _MonoMethod MonoMethod;
typedef struct _MonoObject MonoObject;

extern MonoAssemblyName *mono_assembly_name_new(const char *name);
extern MonoAssembly *mono_assembly_loaded(MonoAssemblyName *aname);
extern MonoImage *mono_assembly_get_image(MonoAssembly *assembly);
extern MonoClass *mono_class_from_name(MonoImage *image, const char *name_space, const char *name);
extern MonoMethod *mono_class_get_method_from_name(MonoClass *klass, const char *name, int param_count);
extern MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
extern void *mono_object_unbox(MonoObject *obj);

#define REGDB_E_CLASSNOTREG 0x80040154
#define E_FAIL 0x80004005

int CoCreateInstance(const void *clsid, void *outer, unsigned int context, const void *iid, void **result)
{
    MonoAssembly *assembly = mono_assembly_loaded(mono_assembly_name_new("Microsoft.Office.Interop.Outlook"));
    MonoClass *klass;
    MonoMethod *method = 0;
    MonoObject *exception = 0;
    MonoObject *pointer;

    if (assembly == 0)
        return REGDB_E_CLASSNOTREG;
    klass = mono_class_from_name(mono_assembly_get_image(assembly), "Microsoft.Office.Interop.Outlook", "ApplicationClass");
    if (klass != 0)
        method = mono_class_get_method_from_name(klass, "Activate", 0);
    if (method == 0)
        return REGDB_E_CLASSNOTREG;
    pointer = mono_runtime_invoke(method, 0, 0, &exception);
    if (exception != 0 || pointer == 0)
        return E_FAIL;
    *result = *(void **)mono_object_unbox(pointer);
    return 0;
}
