internal static partial class Module1
{
    /// <summary>
    /// Copy-assigns the bop at t into s and returns s, so calls can be chained. The offsets give
    /// the layout: a 32-bit word at offset 0, then a bov at offset 4. That bov holds its own word,
    /// with its shared_count 4 bytes further in, so the count sits at offset 8 of the whole bop.
    /// With s at 0x1000, the writes go to 0x1000, 0x1004 and 0x1008, in that order.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bop* CopyAssignHeaderPairBop(boost._bi.bop* s, boost._bi.bop* t)
    {
        *(int*)s = *(int*)t;
        // ptr is the source's nested bov and ptr2 is the destination's. Both start 4 bytes into
        // their outer block.
        boost._bi.bov* ptr = (boost._bi.bov*)((byte*)t + 4);
        boost._bi.bov* ptr2 = (boost._bi.bov*)((byte*)s + 4);
        *(int*)ptr2 = *(int*)ptr;
        // The two plain words are copied byte for byte, but the counted part goes through
        // CopyAssignSharedCount instead of a raw copy. Arguments are destination first, then
        // source, matching s and t.
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)ptr2 + 4), (boost.detail.shared_count*)((byte*)ptr + 4));
        return s;
    }

    /// <summary>
    /// This is the same three-step copy as CopyAssignHeaderPairBop, but the block nested at offset
    /// 4 is a bou rather than a bov. The count still ends up at offset 8.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.boq* CopyAssignHeaderPairBoq(boost._bi.boq* s, boost._bi.boq* t)
    {
        *(int*)s = *(int*)t;
        boost._bi.bou* ptr = (boost._bi.bou*)((byte*)t + 4);
        boost._bi.bou* ptr2 = (boost._bi.bou*)((byte*)s + 4);
        *(int*)ptr2 = *(int*)ptr;
        // The nested bou's count is at offset 4 inside it, which is offset 8 of the boq.
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)ptr2 + 4), (boost.detail.shared_count*)((byte*)ptr + 4));
        return s;
    }

    /// <summary>
    /// Releases only the shared_count at offset 4 of a bow. The word at offset 0 is left as it was,
    /// and nothing here frees the bow itself, so the caller still owns its memory.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBow(boost._bi.bow* s)
    {
        // Offset 4 follows from the flat layout used by CopyAssignCountedBow: one 32-bit word,
        // then the count.
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Copies a bor, which nests a bow at offset 4. The outer word, the bow's word and the bow's
    /// count are handled in the same order as in CopyAssignHeaderPairBop.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bor* CopyAssignHeaderPairBor(boost._bi.bor* s, boost._bi.bor* t)
    {
        *(int*)s = *(int*)t;
        boost._bi.bow* ptr = (boost._bi.bow*)((byte*)t + 4);
        boost._bi.bow* ptr2 = (boost._bi.bow*)((byte*)s + 4);
        *(int*)ptr2 = *(int*)ptr;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)ptr2 + 4), (boost.detail.shared_count*)((byte*)ptr + 4));
        return s;
    }

    /// <summary>
    /// Copies a bos, which nests a bou at offset 4 just as boq does. Only the outer type differs,
    /// and the count again lands at offset 8.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bos* CopyAssignHeaderPairBos(boost._bi.bos* s, boost._bi.bos* t)
    {
        *(int*)s = *(int*)t;
        boost._bi.bou* ptr = (boost._bi.bou*)((byte*)t + 4);
        boost._bi.bou* ptr2 = (boost._bi.bou*)((byte*)s + 4);
        *(int*)ptr2 = *(int*)ptr;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)ptr2 + 4), (boost.detail.shared_count*)((byte*)ptr + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a box, the same way ReleaseSharedCountBow does. The box's
    /// memory stays with the caller.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBox(boost._bi.box* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy-assign. The 32-bit word at offset 0 is copied raw, then the shared_count at offset
    /// 4 goes through CopyAssignSharedCount, and s is returned. Each CopyAssignCounted method in
    /// this class has this two-step shape for its own type.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bot* CopyAssignCountedBot(boost._bi.bot* s, boost._bi.bot* t)
    {
        *(int*)s = *(int*)t;
        // The two parts don't overlap: the word takes bytes 0 to 3 and the count starts at byte 4.
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a boy. The word and the storage of s are left alone.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBoy(boost._bi.boy* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for bou. This is the layout that the header-pair and delete helpers assume at
    /// offset 4 of boq, bos, bom, bon and boo.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bou* CopyAssignCountedBou(boost._bi.bou* s, boost._bi.bou* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count of a boz at offset 4 and leaves the storage in place.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBoz(boost._bi.boz* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for bov, the type nested at offset 4 of bop.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bov* CopyAssignCountedBov(boost._bi.bov* s, boost._bi.bov* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bpa without freeing it.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBpa(boost._bi.bpa* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for bow, the type nested at offset 4 of bor. CopyAssignHeaderPairBor repeats these
    /// two steps inline rather than calling this method.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bow* CopyAssignCountedBow(boost._bi.bow* s, boost._bi.bow* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bpb.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBpb(boost._bi.bpb* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for box: raw word, then counted copy, then s is returned.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.box* CopyAssignCountedBox(boost._bi.box* s, boost._bi.box* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Flat copy for boy, in the same two steps.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.boy* CopyAssignCountedBoy(boost._bi.boy* s, boost._bi.boy* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bpc.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBpc(boost._bi.bpc* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for boz.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.boz* CopyAssignCountedBoz(boost._bi.boz* s, boost._bi.boz* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Flat copy for bpa.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bpa* CopyAssignCountedBpa(boost._bi.bpa* s, boost._bi.bpa* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Flat copy for bpb.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bpb* CopyAssignCountedBpb(boost._bi.bpb* s, boost._bi.bpb* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Flat copy for bpc.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bpc* CopyAssignCountedBpc(boost._bi.bpc* s, boost._bi.bpc* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bpd. Unlike most types here, bpd lives directly in boost
    /// rather than boost._bi, but the offset is the same.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBpd(boost.bpd* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Recovers the managed MPDFView that a native block refers to. The first 32-bit word at x is
    /// read as a GCHandle value, turned back into a handle, and its Target is cast to MPDFView. If
    /// that word is zero, the conversion throws InvalidOperationException. A target of another type
    /// makes the cast throw InvalidCastException, and a null Target gives null.
    /// </summary>
    internal static unsafe JalreRio.Bookshelf.Base.MPDFView GetGcHandleTargetMPDFView(dorrezo.bpf* x)
    {
        // Only 4 bytes are read, so the handle value must have been stored as a 32-bit word at
        // offset 0.
        System.IntPtr intPtr = new System.IntPtr(*(int*)x);
        System.Runtime.InteropServices.GCHandle gChandle;
        // The handle is neither freed nor changed, so this lookup can be repeated any number of
        // times on the same block.
        gChandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (JalreRio.Bookshelf.Base.MPDFView)gChandle.Target;
    }

    /// <summary>
    /// Turns a GCHandle into a raw pointer so it can be kept in native memory. PointerToGcHandle
    /// does the exact reverse, so a round trip gives back a handle equal to inHandle. The pointer
    /// is the handle's own value, not the address of the managed object.
    /// </summary>
    internal static unsafe void* GcHandleToPointer(System.Runtime.InteropServices.GCHandle inHandle)
    {
        System.IntPtr intPtr;
        intPtr = (System.IntPtr)inHandle;
        return intPtr.ToPointer();
    }

    /// <summary>
    /// Rebuilds a GCHandle from a pointer made by GcHandleToPointer. A null inPtr makes the
    /// conversion throw InvalidOperationException. No handle is allocated or freed in either
    /// direction.
    /// </summary>
    internal static unsafe System.Runtime.InteropServices.GCHandle PointerToGcHandle(void* inPtr)
    {
        System.IntPtr intPtr;
        System.Runtime.InteropServices.GCHandle gChandle;
        intPtr = new System.IntPtr(inPtr);
        gChandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return gChandle;
    }

    /// <summary>
    /// Releases a bpj through its sp_counted_base part. The cast keeps the same address, so bpj's
    /// storage must begin with that base.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseBpj(boost.detail.bpj* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Destructor helper for bol. It first releases the count nested at offset 8: the bot at offset
    /// 4, plus 4 for the count inside it. It then frees x only if bit 0 of flags is set. With flags
    /// = 1 it destroys and frees, with flags = 0 it destroys only, and higher bits are ignored, so
    /// 3 acts like 1.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBol(boost._bi.bol* x, uint flags)
    {
        void* result = x;
        boost._bi.bot* ptr = (boost._bi.bot*)((byte*)x + 4);
        // The release happens before any @delete, so the count is never reached through freed
        // memory.
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            // After this call x no longer refers to live storage. result keeps the address only so
            // it can be returned.
            @delete(x);
        }

        // The same address comes back whether or not it was freed.
        return result;
    }

    /// <summary>
    /// Same shape as DeleteAndReleaseBol, with a bou nested at offset 4 and its count at offset 8.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBom(boost._bi.bom* x, uint flags)
    {
        void* result = x;
        boost._bi.bou* ptr = (boost._bi.bou*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// bon nests a bou too, so this matches DeleteAndReleaseBom step for step.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBon(boost._bi.bon* x, uint flags)
    {
        void* result = x;
        boost._bi.bou* ptr = (boost._bi.bou*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// boo has the same bou-at-offset-4 layout, with its count at offset 8.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBoo(boost._bi.boo* x, uint flags)
    {
        void* result = x;
        boost._bi.bou* ptr = (boost._bi.bou*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// bop nests a bov rather than a bou, but both are flat word-then-count types, so the count is
    /// still at offset 8.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBop(boost._bi.bop* x, uint flags)
    {
        void* result = x;
        boost._bi.bov* ptr = (boost._bi.bov*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Delete helper for boq. The offsets match those used by CopyAssignHeaderPairBoq.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBoq(boost._bi.boq* x, uint flags)
    {
        void* result = x;
        boost._bi.bou* ptr = (boost._bi.bou*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// bor nests a bow. The count is at offset 8, as in CopyAssignHeaderPairBor.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBor(boost._bi.bor* x, uint flags)
    {
        void* result = x;
        boost._bi.bow* ptr = (boost._bi.bow*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// bos nests a bou. Destroy first, then an optional free controlled by bit 0.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBos(boost._bi.bos* x, uint flags)
    {
        void* result = x;
        boost._bi.bou* ptr = (boost._bi.bou*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Flat copy for NativeSharedPointer: a raw 32-bit word, then the shared_count at offset 4,
    /// returning s.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.NativeSharedPointer* CopyAssignCountedGf(boost.NativeSharedPointer* s, boost.NativeSharedPointer* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Destroys a bsf by treating it as a bsl, so bsf must begin with a bsl. DeleteAndDestroyBsf
    /// makes the same call and adds the optional free.
    /// </summary>
    internal static unsafe void DestroyBsf(boost.bsf* s)
    {
        DestroyBsl((boost.bsl*)s);
    }

    /// <summary>
    /// Releases the count at offset 4 of a bsj.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBsj(boost.bsj* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Releases the count at offset 4 of a bsk. CopyAssignCountedBsk uses the same layout.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBsk(boost.bsk* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for bsk.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.bsk* CopyAssignCountedBsk(boost.bsk* s, boost.bsk* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Flat copy for awz. DestroyAwz is the matching release used for list nodes further down.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.awz* CopyAssignCountedAwz(boost.awz* s, boost.awz* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Destroys x as a bsl, then frees it when bit 0 of flags is set. x is returned either way.
    /// </summary>
    internal static unsafe void* DeleteAndDestroyBsf(boost.bsf* x, uint flags)
    {
        void* result = x;
        DestroyBsl((boost.bsl*)x);
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Runs DestroyMovieViewerInfo on x, then frees x only if flags has bit 0 set. Destruction
    /// always happens, whatever the flags.
    /// </summary>
    internal static unsafe void* DeleteAndDestroyMovieViewerInfo(JalreRio.Bookshelf.Base.MovieViewer_Info* x, uint flags)
    {
        void* result = x;
        DestroyMovieViewerInfo(x);
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Releases a bso through its sp_counted_base part, which must start at the same address.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseBso(boost.detail.bso* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Releases a bsp through its sp_counted_base part in the same way.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseBsp(boost.detail.bsp* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Releases a bsq through its sp_counted_base part in the same way.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseBsq(boost.detail.bsq* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Destroys an OQTDataRef with DestroyOqtDataRef, then frees it on bit 0 of flags.
    /// </summary>
    internal static unsafe void* DeleteAndDestroyOqtDataRef(dorrezo.OQTDataRef* x, uint flags)
    {
        void* result = x;
        DestroyOqtDataRef(x);
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Releases the count at offset 4 of a btd.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBtd(boost.btd* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for btd.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.btd* CopyAssignCountedBtd(boost.btd* s, boost.btd* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count of a bte, reached through the btg nested at offset 4, so it sits at
    /// offset 8. The outer word and the btg's word are left unchanged.
    /// </summary>
    internal static unsafe void ReleaseSharedCountViaBte(boost._bi.bte* s)
    {
        boost._bi.btg* ptr = (boost._bi.btg*)((byte*)s + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
    }

    /// <summary>
    /// Same two-level release for btf, with a bth nested at offset 4.
    /// </summary>
    internal static unsafe void ReleaseSharedCountViaBtf(boost._bi.btf* s)
    {
        boost._bi.bth* ptr = (boost._bi.bth*)((byte*)s + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
    }

    /// <summary>
    /// Releases the count at offset 4 of a btg. For a bte this is the same count
    /// ReleaseSharedCountViaBte reaches.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBtg(boost._bi.btg* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Header-pair copy for bte with a btg nested at offset 4: outer word, inner word, then the
    /// count at offset 8.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bte* CopyAssignHeaderPairBte(boost._bi.bte* s, boost._bi.bte* t)
    {
        *(int*)s = *(int*)t;
        boost._bi.btg* ptr = (boost._bi.btg*)((byte*)t + 4);
        boost._bi.btg* ptr2 = (boost._bi.btg*)((byte*)s + 4);
        *(int*)ptr2 = *(int*)ptr;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)ptr2 + 4), (boost.detail.shared_count*)((byte*)ptr + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bth.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBth(boost._bi.bth* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Header-pair copy for btf with a bth nested at offset 4, in the same order as the bte
    /// version.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.btf* CopyAssignHeaderPairBtf(boost._bi.btf* s, boost._bi.btf* t)
    {
        *(int*)s = *(int*)t;
        boost._bi.bth* ptr = (boost._bi.bth*)((byte*)t + 4);
        boost._bi.bth* ptr2 = (boost._bi.bth*)((byte*)s + 4);
        *(int*)ptr2 = *(int*)ptr;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)ptr2 + 4), (boost.detail.shared_count*)((byte*)ptr + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bti.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBti(boost._bi.bti* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for btg, the layout assumed at offset 4 of bte.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.btg* CopyAssignCountedBtg(boost._bi.btg* s, boost._bi.btg* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a btj.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBtj(boost._bi.btj* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for bth, the layout assumed at offset 4 of btf.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bth* CopyAssignCountedBth(boost._bi.bth* s, boost._bi.bth* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a btk.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBtk(boost._bi.btk* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for bti.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bti* CopyAssignCountedBti(boost._bi.bti* s, boost._bi.bti* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Flat copy for btj.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.btj* CopyAssignCountedBtj(boost._bi.btj* s, boost._bi.btj* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Flat copy for btk.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.btk* CopyAssignCountedBtk(boost._bi.btk* s, boost._bi.btk* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bsz. DeleteAndReleaseBsz does the same and can also
    /// free.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBsz(boost.bsz* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Same lookup as GetGcHandleTargetMPDFView, for MQuickLookup. A zero handle word throws, and a
    /// wrongly typed target fails the cast.
    /// </summary>
    internal static unsafe JalreRio.Bookshelf.Base.MQuickLookup GetGcHandleTargetMQuickLookup(dorrezo.btn* x)
    {
        System.IntPtr intPtr = new System.IntPtr(*(int*)x);
        System.Runtime.InteropServices.GCHandle gChandle;
        gChandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (JalreRio.Bookshelf.Base.MQuickLookup)gChandle.Target;
    }

    /// <summary>
    /// Destroys a bts as a btt, so a bts must be laid out as a btt from its first byte.
    /// </summary>
    internal static unsafe void DestroyStdBts(std.bts* x)
    {
        DestroyBtt((std.btt*)x);
    }

    /// <summary>
    /// Unlike the nested types above, bsz is flat, so its count is directly at offset 4. After the
    /// release, bit 0 of flags decides whether x is freed.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBsz(boost.bsz* x, uint flags)
    {
        void* result = x;
        DestroySharedCount((boost.detail.shared_count*)((byte*)x + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Same conversion as GcHandleToPointer. Its result is meant to be read back with
    /// PointerToGcHandleOther.
    /// </summary>
    internal static unsafe void* GcHandleToPointerOther(System.Runtime.InteropServices.GCHandle inHandle)
    {
        System.IntPtr intPtr;
        intPtr = (System.IntPtr)inHandle;
        return intPtr.ToPointer();
    }

    /// <summary>
    /// Reverse of GcHandleToPointerOther. A null pointer throws InvalidOperationException.
    /// </summary>
    internal static unsafe System.Runtime.InteropServices.GCHandle PointerToGcHandleOther(void* inPtr)
    {
        System.IntPtr intPtr;
        System.Runtime.InteropServices.GCHandle gChandle;
        intPtr = new System.IntPtr(inPtr);
        gChandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return gChandle;
    }

    /// <summary>
    /// Passes x to OrphanIterator through its _Iterator_base_aux part, which the cast assumes
    /// begins at x. It then returns x unchanged so the call can be used inside an expression.
    /// </summary>
    internal static unsafe std.btu* FinishIteratorBtu(std.btu* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    internal static unsafe std.btv* FinishIteratorBtv(std.btv* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    /// <summary>
    /// Releases a bty through its sp_counted_base part.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseBty(boost.detail.bty* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Delete helper for bte. The count is reached through the btg at offset 4, as in
    /// ReleaseSharedCountViaBte, and x is freed on bit 0 of flags.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBte(boost._bi.bte* x, uint flags)
    {
        void* result = x;
        boost._bi.btg* ptr = (boost._bi.btg*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Delete helper for btf, through the bth at offset 4.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBtf(boost._bi.btf* x, uint flags)
    {
        void* result = x;
        boost._bi.bth* ptr = (boost._bi.bth*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Same iterator step as FinishIteratorBtu, for bve.
    /// </summary>
    internal static unsafe std.bve* FinishIteratorBve(std.bve* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    internal static unsafe std.bvf* FinishIteratorBvf(std.bvf* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    /// <summary>
    /// Same iterator step, for bvp.
    /// </summary>
    internal static unsafe std.bvp* FinishIteratorBvp(std.bvp* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    internal static unsafe std.bvq* FinishIteratorBvq(std.bvq* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    /// <summary>
    /// Copies a SearchResults in three parts: an ny at offset 0, an nd at offset 32, and a single
    /// byte at offset 64. The first two use their own copy routines, while the byte is copied raw.
    /// These constants must match the native layout, so moving a field means changing them here.
    /// </summary>
    internal static unsafe LormeFen.SearchResults* CopySearchResults(LormeFen.SearchResults* s, LormeFen.SearchResults* t)
    {
        CopyAssignNy((std.ny*)s, (std.ny*)t);
        CopyAssignNd((std.nd*)((byte*)s + 32), (std.nd*)((byte*)t + 32));
        *(byte*)((byte*)s + 64) = *(byte*)((byte*)t + 64);
        return s;
    }

    /// <summary>
    /// An mr is copied as an ny, the same routine SearchResults uses for its first part.
    /// </summary>
    internal static unsafe std.mr* CopyAssignStdMr(std.mr* s, std.mr* t)
    {
        CopyAssignNy((std.ny*)s, (std.ny*)t);
        return s;
    }

    /// <summary>
    /// An ms is copied as an nd, the routine used for the part at offset 32 of SearchResults.
    /// </summary>
    internal static unsafe std.ms* CopyAssignStdMs(std.ms* s, std.ms* t)
    {
        CopyAssignNd((std.nd*)s, (std.nd*)t);
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bwi.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBwi(boost.bwi* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for bwi.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.bwi* CopyAssignCountedBwi(boost.bwi* s, boost.bwi* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count of a bwj through the bwl nested at offset 4, so at offset 8.
    /// </summary>
    internal static unsafe void ReleaseSharedCountViaBwj(boost._bi.bwj* s)
    {
        boost._bi.bwl* ptr = (boost._bi.bwl*)((byte*)s + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
    }

    /// <summary>
    /// Destroys a bwk by treating it as a bwo.
    /// </summary>
    internal static unsafe void DestroyBwk(boost.bwk* s)
    {
        DestroyBwo((boost.bwo*)s);
    }

    /// <summary>
    /// Releases the count at offset 4 of a bwl.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBwl(boost._bi.bwl* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Header-pair copy for bwj with a bwl nested at offset 4, matching the offsets of the bwj
    /// release and delete helpers.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bwj* CopyAssignHeaderPairBwj(boost._bi.bwj* s, boost._bi.bwj* t)
    {
        *(int*)s = *(int*)t;
        boost._bi.bwl* ptr = (boost._bi.bwl*)((byte*)t + 4);
        boost._bi.bwl* ptr2 = (boost._bi.bwl*)((byte*)s + 4);
        *(int*)ptr2 = *(int*)ptr;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)ptr2 + 4), (boost.detail.shared_count*)((byte*)ptr + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bwm.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBwm(boost._bi.bwm* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    /// <summary>
    /// Flat copy for bwl, the layout assumed inside bwj.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bwl* CopyAssignCountedBwl(boost._bi.bwl* s, boost._bi.bwl* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Releases the count at offset 4 of a bwn.
    /// </summary>
    internal static unsafe void ReleaseSharedCountBwn(boost._bi.bwn* s)
    {
        DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bwm* CopyAssignCountedBwm(boost._bi.bwm* s, boost._bi.bwm* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.bwn* CopyAssignCountedBwn(boost._bi.bwn* s, boost._bi.bwn* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Same lookup as GetGcHandleTargetMPDFView, for MAutocompleteJob, with the same exceptions for
    /// a zero word or a wrong type.
    /// </summary>
    internal static unsafe JalreRio.Bookshelf.Base.MAutocompleteJob GetGcHandleTargetMAutocompleteJob(dorrezo.bwp* x)
    {
        System.IntPtr intPtr = new System.IntPtr(*(int*)x);
        System.Runtime.InteropServices.GCHandle gChandle;
        gChandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (JalreRio.Bookshelf.Base.MAutocompleteJob)gChandle.Target;
    }

    /// <summary>
    /// Flat copy for alj.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.alj* CopyAssignCountedAlj(boost.alj* s, boost.alj* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Handle-to-pointer conversion. It pairs with PointerToGcHandleAlt, and a round trip returns
    /// an equal handle.
    /// </summary>
    internal static unsafe void* GcHandleToPointerAlt(System.Runtime.InteropServices.GCHandle inHandle)
    {
        System.IntPtr intPtr;
        intPtr = (System.IntPtr)inHandle;
        return intPtr.ToPointer();
    }

    /// <summary>
    /// Reverse of GcHandleToPointerAlt. A null pointer throws InvalidOperationException.
    /// </summary>
    internal static unsafe System.Runtime.InteropServices.GCHandle PointerToGcHandleAlt(void* inPtr)
    {
        System.IntPtr intPtr;
        System.Runtime.InteropServices.GCHandle gChandle;
        intPtr = new System.IntPtr(inPtr);
        gChandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return gChandle;
    }

    /// <summary>
    /// Releases a bwr through its sp_counted_base part.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseBwr(boost.detail.bwr* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Delete helper for bwj. It releases the count at offset 8, then frees x on bit 0 of flags.
    /// </summary>
    internal static unsafe void* DeleteAndReleaseBwj(boost._bi.bwj* x, uint flags)
    {
        void* result = x;
        boost._bi.bwl* ptr = (boost._bi.bwl*)((byte*)x + 4);
        DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Destroys an aai as an adi. abf, abn and abv are destroyed the same way, so each of the four
    /// must begin with an adi.
    /// </summary>
    internal static unsafe void DestroyAai(std.aai* x)
    {
        DestroyAdi((std.adi*)x);
    }

    /// <summary>
    /// Destroys a bxq as a byc. bxr, bxs and bxt follow the same pattern.
    /// </summary>
    internal static unsafe void DestroyBxq(std.bxq* x)
    {
        DestroyByc((std.byc*)x);
    }

    internal static unsafe void DestroyAbf(std.abf* x)
    {
        DestroyAdi((std.adi*)x);
    }

    internal static unsafe void DestroyBxr(std.bxr* x)
    {
        DestroyByc((std.byc*)x);
    }

    internal static unsafe void DestroyAbn(std.abn* x)
    {
        DestroyAdi((std.adi*)x);
    }

    internal static unsafe void DestroyBxs(std.bxs* x)
    {
        DestroyByc((std.byc*)x);
    }

    internal static unsafe void DestroyAbv(std.abv* x)
    {
        DestroyAdi((std.adi*)x);
    }

    internal static unsafe void DestroyBxt(std.bxt* x)
    {
        DestroyByc((std.byc*)x);
    }

    /// <summary>
    /// Orphans the iterator through its base part and returns it.
    /// </summary>
    internal static unsafe std.agp* FinishIteratorAgp(std.agp* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    internal static unsafe std.byh* FinishIteratorByh(std.byh* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    internal static unsafe std.agt* FinishIteratorAgt(std.agt* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    internal static unsafe std.byi* FinishIteratorByi(std.byi* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    /// <summary>
    /// Destroys a bxs list node. The node's value sits 12 bytes in, after the node's own fields,
    /// and is destroyed as an awz. The node is then freed if bit 0 of flags is set.
    /// DestroyNodeStorage does the same destroy but never frees.
    /// </summary>
    internal static unsafe void* DeleteAndDestroyNode(std.bxs._Node* x, uint flags)
    {
        void* result = x;
        // The value is viewed as a byj, then cast to awz, so byj and awz must share a layout.
        // DestroyByj relies on the same thing.
        std.byj* ptr = (std.byj*)((byte*)x + 12);
        DestroyAwz((boost.awz*)ptr);
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Destroys only the value at offset 12 of a node. The node's memory and its first 12 bytes are
    /// left alone.
    /// </summary>
    internal static unsafe void DestroyNodeStorage(std.bxs._Node* x)
    {
        std.byj* ptr = (std.byj*)((byte*)x + 12);
        DestroyAwz((boost.awz*)ptr);
    }

    /// <summary>
    /// Destroys a byj by treating it as an awz, which matches how node values are handled above.
    /// </summary>
    internal static unsafe void DestroyByj(std.byj* s)
    {
        DestroyAwz((boost.awz*)s);
    }

    /// <summary>
    /// Releases a byk through its sp_counted_base part.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseByk(boost.detail.byk* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Releases a byl through its sp_counted_base part.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseByl(boost.detail.byl* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Runs DestroyLayoutAccessibility on x, then frees it on bit 0 of flags.
    /// </summary>
    internal static unsafe void* DeleteAndDestroyLayoutAccessibility(dorrezo.LayoutAccessibility* x, uint flags)
    {
        void* result = x;
        DestroyLayoutAccessibility(x);
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Runs DestroyViewAccess on x, then frees it on bit 0 of flags.
    /// </summary>
    internal static unsafe void* DeleteAndDestroyViewAccess(dorrezo.ViewAccess* x, uint flags)
    {
        void* result = x;
        DestroyViewAccess(x);
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Flat copy for bsz, the counterpart of its release and delete helpers.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.bsz* CopyAssignCountedBsz(boost.bsz* s, boost.bsz* t)
    {
        *(int*)s = *(int*)t;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)t + 4));
        return s;
    }

    /// <summary>
    /// Destroys a bza as a bzb.
    /// </summary>
    internal static unsafe void DestroyBza(std.bza* x)
    {
        DestroyBzb((std.bzb*)x);
    }

    internal static unsafe std.bzf* FinishIteratorBzf(std.bzf* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    internal static unsafe std.bzg* FinishIteratorBzg(std.bzg* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    /// <summary>
    /// Releases a btx through its sp_counted_base part.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseBtx(boost.detail.btx* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Releases a bzh through its sp_counted_base part.
    /// </summary>
    internal static unsafe void ReleaseSpCountedBaseBzh(boost.detail.bzh* x)
    {
        ReleaseSpCountedBase((boost.detail.sp_counted_base*)x);
    }

    /// <summary>
    /// Runs DestroyDictionaryInfo on x, then frees it when flags has bit 0 set. The same address is
    /// returned either way.
    /// </summary>
    internal static unsafe void* DeleteAndDestroyDictionaryInfo(DictionaryManager.DictionaryInfo* x, uint flags)
    {
        void* result = x;
        DestroyDictionaryInfo(x);
        if((flags & 1u) != 0u)
        {
            @delete(x);
        }

        return result;
    }

    /// <summary>
    /// Has an empty body, so calling it has no effect.
    /// </summary>
    internal static void tss_cleanup_implemented()
    {
    }

    /// <summary>
    /// Destroys a ColorVisitor through its XMLVisitor part, so the visitor must begin with an
    /// XMLVisitor.
    /// </summary>
    internal static unsafe void DestroyColorVisitor(ColorVisitor* x)
    {
        DestroyXmlVisitor((XMLVisitor*)x);
    }

    /// <summary>
    /// Destroys a can as a caq.
    /// </summary>
    internal static unsafe void DestroyCan(std.can* x)
    {
        DestroyCaq((std.caq*)x);
    }

    /// <summary>
    /// Orphans the iterator through its base part and returns it.
    /// </summary>
    internal static unsafe std.car* FinishIteratorCar(std.car* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    internal static unsafe std.cas* FinishIteratorCas(std.cas* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    /// <summary>
    /// Copy-assigns into a DashLormeFen_Info from a vd of another type. Both must use the
    /// word-then-count layout, because offset 0 is copied raw and offset 4 is treated as a
    /// shared_count on both sides. s is returned.
    /// </summary>
    internal static unsafe JalreRio.Bookshelf.Base.DashLormeFen_Info* CopyAssignDashLormeFenInfo(JalreRio.Bookshelf.Base.DashLormeFen_Info* s, boost.vd* inVBK)
    {
        *(int*)s = *(int*)inVBK;
        CopyAssignSharedCount((boost.detail.shared_count*)((byte*)s + 4), (boost.detail.shared_count*)((byte*)inVBK + 4));
        return s;
    }

    /// <summary>
    /// Destroys a cbh as a cbj.
    /// </summary>
    internal static unsafe void DestroyCbh(std.cbh* x)
    {
        DestroyCbj((std.cbj*)x);
    }

    /// <summary>
    /// Orphans the iterator through its base part and returns it.
    /// </summary>
    internal static unsafe std.cbn* FinishIteratorCbn(std.cbn* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }

    /// <summary>
    /// Same step for cbo: OrphanIterator on its base part, then x is returned.
    /// </summary>
    internal static unsafe std.cbo* FinishIteratorCbo(std.cbo* x)
    {
        OrphanIterator((std._Iterator_base_aux*)x);
        return x;
    }
}

namespace std
{
    /// <summary>
    /// A 28-byte sequentially laid out value type. It declares no fields, so its contents are
    /// reached only through the Module1 copy and destroy routines that its two members forward to.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 28)]
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [System.Runtime.CompilerServices.UnsafeValueType]
    internal struct ManagedBlock28
    {
        /// <summary>
        /// Copies the block at t into s through Module1.CopyAssignManagedBlock28. Both pointers
        /// must refer to 28-byte blocks of this type.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void CopyFrom(ManagedBlock28* s, ManagedBlock28* t)
        {
            Module1.CopyAssignManagedBlock28(s, t);
        }

        /// <summary>
        /// Hands s to Module1.DestroyManagedBlock28. It is the only teardown path this struct
        /// exposes.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void Dispose(ManagedBlock28* s)
        {
            Module1.DestroyManagedBlock28(s);
        }

    }

    /// <summary>
    /// Exposes only a copy operation, with no Dispose counterpart, unlike ManagedBlock28.
    /// </summary>
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    [System.Runtime.CompilerServices.NativeCppClass]
    internal struct CopyableBlock
    {
        /// <summary>
        /// Forwards to Module1.CopyAssignCopyableBlock, destination first and source second.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void CopyFrom(CopyableBlock* s, CopyableBlock* t)
        {
            Module1.CopyAssignCopyableBlock(s, t);
        }

    }
}

namespace JalreRio.Bookshelf.Base
{
    using System;

    /// <summary>
    /// Storage for when a device is inserted/removed.
    /// </summary>
    public sealed class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Set once by the constructor. There is no setter, so it never changes afterwards.
        /// </summary>
        private string fDriveRoot;

        /// <summary>
        /// Stores inDriveRoot as given, with no check, so null or an empty string is kept and later
        /// returned by Drive.
        /// </summary>
        public DeviceEventArgs(string inDriveRoot)
        {
            fDriveRoot = inDriveRoot;
        }

        /// <summary>
        /// Returns the stored drive root exactly as it was passed in.
        /// </summary>
        public string Drive
        {
            get
            {
                return fDriveRoot;
            }
        }
    }
}
