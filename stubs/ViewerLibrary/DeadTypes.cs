// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// the opaque engine types that only the unused copy/destroy helpers of the wrapper name.
namespace boost._bi
{
	internal struct bol { } internal struct bom { } internal struct bon { } internal struct boo { } internal struct bop { }
	internal struct boq { } internal struct bor { } internal struct bos { } internal struct bot { } internal struct bou { }
	internal struct bov { } internal struct bow { } internal struct box { } internal struct boy { } internal struct boz { }
	internal struct bpa { } internal struct bpb { } internal struct bpc { } internal struct bte { } internal struct btf { }
	internal struct btg { } internal struct bth { } internal struct bti { } internal struct btj { } internal struct btk { }
	internal struct bwj { } internal struct bwl { } internal struct bwm { } internal struct bwn { }
}
namespace boost
{
	internal struct bpd { } internal struct bsf { } internal struct bsl { } internal struct bsj { } internal struct bsk { }
	internal struct awz { } internal struct btd { } internal struct bsz { } internal struct bwi { } internal struct bwk { }
	internal struct bwo { } internal struct alj { } internal struct vd { }
}
namespace boost.detail
{
	/// <summary>
	/// sp_counted_base is an empty struct in this stub. In Boost it is the control block behind
	/// shared_ptr and weak_ptr: it holds the use and weak reference counts, disposes the object
	/// when the use count reaches zero, and frees itself when the weak count does too.
	/// </summary>
	internal struct sp_counted_base { } internal struct bpj { } internal struct bso { } internal struct bsp { } internal struct bsq { }
	internal struct bty { } internal struct bwr { } internal struct byk { } internal struct byl { } internal struct btx { } internal struct bzh { }
}
namespace dorrezo
{
	internal struct bpf { } internal struct btn { } internal struct bwp { }
	internal struct OQTDataRef { } internal struct LayoutAccessibility { } internal struct ViewAccess { }
}
namespace std
{
	internal struct _Iterator_base_aux { } internal struct bts { } internal struct btt { } internal struct btu { } internal struct btv { }
	internal struct bve { } internal struct bvf { } internal struct bvp { } internal struct bvq { } internal struct ny { } internal struct nd { }
	internal struct mr { } internal struct ms { } internal struct aai { } internal struct adi { } internal struct bxq { } internal struct byc { }
	internal struct abf { } internal struct bxr { } internal struct abn { } internal struct abv { } internal struct bxt { }
	internal struct bxs { internal struct _Node { } }
	internal struct agp { } internal struct byh { } internal struct agt { } internal struct byi { } internal struct byj { } internal struct bza { }
	internal struct bzb { } internal struct bzf { } internal struct bzg { } internal struct can { } internal struct caq { } internal struct car { }
	internal struct cas { } internal struct cbh { } internal struct cbj { } internal struct cbn { } internal struct cbo { }
}
namespace JalreRio.Bookshelf.Base { internal struct MovieViewer_Info { } }
internal struct ColorVisitor { }
internal struct XMLVisitor { }
internal struct DictionaryManager { internal struct DictionaryInfo { } }
